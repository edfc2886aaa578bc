using System.Xml.Serialization;

namespace DrawingNotesXML
{
  /// <summary>
  /// Members are serialized by name, so renaming one breaks stored XML. Blank is 0 and is the
  /// default value.
  /// </summary>
  [XmlRoot("Template", Namespace = "", DataType = "string", IsNullable = true)]
  public enum NoteTypes_e
  {
    Custom = 1,
    GTol = 2,
    NewColumn = 3,
    Standard = 4,
    Unknown = 5,
    Blank = 0
  }
}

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
    Blank = 0,
    // Types the add-in names that have no other member here.
    DATUM = 6,
    Revision = 8,
    Note = 9,
    PropLinked = 10,
    Table = 11,
    BOM_TABLE_ITEMS = 12,
    StandardText = 14
  }
}

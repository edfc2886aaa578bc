/*
 * Holds one extracted drawing note, with its ID, text, position and leader flag, serialized as
 * child elements rather than attributes.
 */
using System.Xml.Serialization;

namespace DrawingNotesXML
{
  public class ExtractedMigrateDwgNotes
  {
    [XmlElement] public int AnnotationID;
    [XmlElement] public string NoteText;
    [XmlElement] public double xCoord;
    [XmlElement] public double yCoord;
    [XmlElement] public bool HasLeader;
  }
}

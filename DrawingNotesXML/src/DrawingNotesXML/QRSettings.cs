/*
 * Describes QR code content: repeated custom-property and field-selection child elements, each
 * carrying a ModelProp flag, and a separator string stored as an attribute.
 */
using System.Xml.Serialization;

namespace DrawingNotesXML
{
  public class QRSettings
  {
    [XmlElement] public QRCustomProp[] QRCustomProp;
    [XmlElement] public QRFieldSelection[] QRFieldSelection;
    [XmlAttribute] public string QRSeparator;
  }

  public class QRFieldSelection
  {
    [XmlAttribute] public string FieldValue;
    [XmlAttribute] public int FieldIndex;
    [XmlAttribute] public bool ModelProp;
  }

  public class QRCustomProp
  {
    [XmlAttribute] public string PropName;
    [XmlAttribute] public bool IncludePropertyName;
    [XmlAttribute] public bool ModelProp;
  }
}

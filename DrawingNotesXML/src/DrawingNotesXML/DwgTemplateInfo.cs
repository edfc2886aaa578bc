/*
 * Describes placement settings for one drawing template, read and written by XmlSerializer as
 * attributes of a single element: table position and spacing, anchoring, column offsets, QR
 * placement and default category.
 */
using System.Xml.Serialization;

namespace DrawingNotesXML
{
  public class DwgTemplateInfo
  {
    [XmlAttribute] public string TemplatePath;
    [XmlAttribute] public double RowSpacing;
    [XmlAttribute] public double maxWidth;
    [XmlAttribute] public bool Anchored;
    [XmlAttribute] public string AnchorCorner;
    [XmlAttribute] public double xCoord;
    [XmlAttribute] public double yCoord;
    [XmlAttribute] public double xColumnOffset;
    [XmlAttribute] public double yColumnOffset;
    [XmlAttribute] public bool EnableQR;
    [XmlAttribute] public double QRxCoord;
    [XmlAttribute] public double QRyCoord;
    [XmlAttribute] public double QRSize;
    [XmlAttribute] public bool QROnSheetFormat;
    [XmlAttribute] public bool UseDefaultCategory;
    [XmlAttribute] public string DefaultCategoryID;
    /// <summary>
    /// Left at 1 when the attribute is absent, because XmlSerializer only overwrites attributes
    /// present in the XML.
    /// </summary>
    [XmlAttribute] public int SheetFormatVersion = 1;
  }
}

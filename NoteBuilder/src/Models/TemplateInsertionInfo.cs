/*
 * Holds the placement settings for one sheet format as plain auto-properties with no change
 * notification. The nullable coordinates, offsets, size, width and spacing keep an unset value
 * apart from 0. SheetFormatVersion starts at 1 on each new instance, and ToString returns
 * TemplatePath, so a list of these shows their paths.
 */
namespace NoteBuilder.Models
{
    /// <summary>
    /// Note table and QR placement for one drawing sheet format, as stored in
    /// NoteSettings.DwgTemplateInfo.
    /// </summary>
    public class TemplateInsertionInfo
    {
        public string TemplatePath { get; set; }
        public bool QREnabled { get; set; }
        public double? QRxCoord { get; set; }
        public double? QRyCoord { get; set; }
        public double? QRSize { get; set; }
        public bool AddQRToSheetFormat { get; set; }
        public double? xCoord { get; set; }
        public double? yCoord { get; set; }
        public double? xColumnOffset { get; set; }
        public double? yColumnOffset { get; set; }
        public bool anchored { get; set; }
        public string anchorCorner { get; set; }
        public double? maxWidth { get; set; }
        public double? RowSpacing { get; set; }
        public bool UseDefaultCategory { get; set; }
        public string DefaultCategoryID { get; set; }
        public int SheetFormatVersion { get; set; } = 1;

        public override string ToString()
        {
            return TemplatePath;
        }
    }
}

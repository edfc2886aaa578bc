/*
 * Plain public fields for a table's coordinates, column offsets and default category; only the
 * maximum width (0.10) and row spacing (0.005) start with non-default values.
 */
namespace DrawingNotes.SWxMethods
{
    public class SheetFormatTableParameters
    {
        public SheetFormatTableParameters()
        {

        }
        public bool sheetFormatDefined;
        public double tableXcoord;
        public double tableYcoord;
        public double tableMaxWidth = 0.10;
        public double columnXoffset;
        public double columnYoffset;
        public double tableRowSpacing = 0.005;
        public string defaultCategoryId;
    }
}

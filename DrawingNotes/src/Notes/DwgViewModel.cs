/*
 * Pairs a SolidWorks drawing View with a display name.
 */
using SolidWorks.Interop.sldworks;

namespace DrawingNotes.Notes
{
    public class DwgViewModel
    {
        public View swView { get; set; }
        public string ViewName { get; set; }
    }
}

using DrawingNotesXML;
using Serilog;
using SolidWorks.Interop.sldworks;
using VersaNoteLicense;

namespace DrawingNotes
{
    /// <summary>
    /// What the table update paths need from the add-in, built by SwAddin at connect time, on each
    /// document open and for each COM API call. DocHandler is null when no document handler is
    /// tracked for the active document.
    /// </summary>
    public class UpdateParams
    {
        public string AppName { get; set; }
        public ISldWorks iSwApp { get; set; }
        public ILogger Logger { get; set; }
        public string MigrateExportPath { get; set; }
        public Template Template { get; set; }
        public VersaNoteLicenseInfo VersaNoteLicenseInfo { get; set; }
        public DocumentEventHandler DocHandler { get; set; }
    }
}

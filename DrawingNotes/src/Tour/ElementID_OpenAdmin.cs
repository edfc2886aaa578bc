namespace DrawingNotes.Tour
{
    /// <summary>
    /// Step identifiers for the tour shown when relaunching in Admin Mode is offered.
    /// </summary>
    public static class ElementID_OpenAdmin
    {
        // this window is displayed when
        // the currently open SolidWorks instance
        // is not running in Admin Mode
        public static readonly string AskLaunchAdmin = "AskLaunchAdmin";
        public static readonly string OpenAdmin = "OpenAdmin";
    }
}

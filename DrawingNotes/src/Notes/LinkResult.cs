namespace DrawingNotes.Notes
{
    public enum LinkStatus_e
    {
        Linked,
        Suppressed,
        Missing
    }

    /// <summary>
    /// Result of the child link check: the status, and for a suppressed or missing link the name
    /// of the component it points at.
    /// </summary>
    public struct LinkResult
    {
        public LinkStatus_e LinkSatus;
        public string CmponentName;
    }
}

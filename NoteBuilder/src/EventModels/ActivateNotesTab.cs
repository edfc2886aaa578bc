namespace NoteBuilder.EventModels
{
    /// <summary>
    /// For when a user wishes to create a new note
    /// </summary>
    public class ActivateNotesTab
    {
        /// <summary>
        /// Carries no data. The event's type alone is the signal.
        /// </summary>
        public ActivateNotesTab()
        {

        }
    }
}

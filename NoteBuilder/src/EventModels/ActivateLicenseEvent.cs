namespace NoteBuilder.EventModels
{
    /// <summary>
    /// Let other classes know they should activate the Access tab
    /// </summary>
    public class ActivateLicenseEvent
    {
        /// <summary>
        /// Carries no data. The event's type alone is the signal.
        /// </summary>
        public ActivateLicenseEvent()
        {

        }
    }
}

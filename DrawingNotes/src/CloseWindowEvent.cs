using System;

namespace DrawingNotes
{
    /// <summary>
    /// Passed with OnRequestClose. True when the window is closed by its X button rather than by
    /// one of its own commands.
    /// </summary>
    public class CloseWindowEvent : EventArgs
    {
        public bool XButton { get; }

        public CloseWindowEvent(bool xButton)
        {
            XButton = xButton;
        }
    }
}

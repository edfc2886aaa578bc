using MahApps.Metro.Controls;

namespace DrawingNotes
{
    /// <summary>
    /// Shown while the trial request runs; SwAddin.HandleCreateTrialNotification closes it.
    /// </summary>
    public partial class CreateTrial : MetroWindow
    {
        public CreateTrial()
        {
            InitializeComponent();
        }
    }
}

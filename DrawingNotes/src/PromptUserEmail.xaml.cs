using System.Windows;
using MahApps.Metro.Controls;

namespace DrawingNotes
{
    /// <summary>
    /// Asks for the trial e-mail; CreateTrialAsync reads EmailTextbox after the dialog closes, and
    /// an empty text means the user cancelled.
    /// </summary>
    public partial class PromptUserEmail : MetroWindow
    {
        public PromptUserEmail()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            EmailTextbox.Text = "";
            Close();
        }
    }
}

using MahApps.Metro.Controls;

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticInfoView.xaml; Send and Cancel run the model's methods of
    /// the same names.
    /// </summary>
    public partial class DiagnosticInfoView : MetroWindow
    {
        public DiagnosticInfoView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for QRView.xaml
    /// </summary>
    public partial class QRView : UserControl
    {
        public QRView()
        {
            InitializeComponent();
        }
    }
}

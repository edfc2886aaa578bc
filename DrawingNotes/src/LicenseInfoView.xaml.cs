using MahApps.Metro.Controls;

namespace DrawingNotes
{
    /// <summary>
    /// Interaction logic for LicenseInfoView.xaml
    /// </summary>
    public partial class LicenseInfoView : MetroWindow
    {
        public LicenseInfoView()
        {
            InitializeComponent();
        }
    }
}

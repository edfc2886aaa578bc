using MahApps.Metro.Controls;

namespace DrawingNotes
{
    /// <summary>
    /// Interaction logic for AssyChildPropView.xaml
    /// </summary>
    public partial class AssyChildPropView : MetroWindow
    {
        public AssyChildPropView()
        {
            InitializeComponent();
        }
    }
}

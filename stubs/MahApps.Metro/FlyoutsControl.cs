// Stand-in for MahApps.Metro: the host of a window's flyouts, overlaid on the window content.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new System.Windows.FrameworkElementFactory(typeof(Grid)));
        }
    }
}

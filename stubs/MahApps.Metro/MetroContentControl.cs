// Stand-in for MahApps.Metro: the content control the tab views derive from (a plain ContentControl).
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroContentControl : ContentControl
    {
    }
}

// Stand-in for FontAwesome.Sharp: an icon image; the project sets no icon on it, so it is a plain WPF Image.
using System.Windows.Controls;

namespace FontAwesome.Sharp
{
    public class IconImage : Image
    {
    }
}

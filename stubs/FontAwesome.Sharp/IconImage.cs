// Stand-in for FontAwesome.Sharp: an icon image; it draws no glyph, so it is a plain WPF Image with the Icon the window sets.
using System.Windows.Controls;

namespace FontAwesome.Sharp
{
    public class IconImage : Image
    {
        public IconChar Icon { get; set; }
    }

    public enum IconChar
    {
        None,
        Info
    }
}

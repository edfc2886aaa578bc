// Stand-in for MahApps.Metro: the window edge a Flyout slides in from.
namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Left,
        Right,
        Bottom
    }
}

using System.Windows;

namespace NoteBuilder
{
    /// <summary>
    /// The admin program. Its resources start the bootstrapper and load the theme.
    /// </summary>
    public partial class App : Application
    {
    }
}

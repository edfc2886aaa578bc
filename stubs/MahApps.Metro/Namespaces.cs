// Stand-in for MahApps.Metro: keeps the dialogs namespace that the project's using directives name; nothing in it is used.
namespace MahApps.Metro.Controls.Dialogs
{
    internal static class NamespaceHolder
    {
    }
}

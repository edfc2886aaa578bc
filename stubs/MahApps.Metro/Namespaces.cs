// Stand-in for MahApps.Metro: keeps the dialogs namespace that 006 BuilderViewModel.cs names in a using directive; nothing in it is used.
namespace MahApps.Metro.Controls.Dialogs
{
    internal static class NamespaceHolder
    {
    }
}

// Stand-in for Notification.Wpf: keeps the namespaces that the project's using directives name; nothing in them is used.
namespace Notification.Wpf.Helper
{
    internal static class NamespaceHolder
    {
    }
}

namespace Notification.Wpf.Swx
{
    internal static class NamespaceHolder
    {
    }
}

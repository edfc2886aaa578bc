// Stand-in for Notification.Wpf: the kinds of toast.
namespace Notification.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error,
        Notification
    }
}

// Stand-in for Notification.Wpf: the text and kind of one toast.
namespace Notification.Wpf
{
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType Type { get; set; }
    }
}

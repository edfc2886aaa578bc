// Stand-in for Notification.Wpf: a window area (found by its name) that stacks the toasts sent to it.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Notification.Wpf.Controls
{
    public class NotificationArea : ItemsControl
    {
        internal static readonly List<NotificationArea> Areas = new List<NotificationArea>();

        public NotificationArea()
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Bottom;
            Loaded += (s, e) => Areas.Add(this);
            Unloaded += (s, e) => Areas.Remove(this);
        }
    }
}

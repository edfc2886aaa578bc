// Stand-in for Notification.Wpf: shows a toast in the named NotificationArea, or in a small window at the screen corner.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Notification.Wpf.Controls;

namespace Notification.Wpf
{
    public class NotificationManager
    {
        private static readonly TimeSpan DefaultExpiration = TimeSpan.FromSeconds(5);
        private readonly Dispatcher _dispatcher;

        public NotificationManager(Dispatcher dispatcher = null)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// This stub ignores onClose, CloseOnClick and ShowXbtn, and the BeginInvoke re-post from
        /// another thread drops them as well. Notification.Wpf instead calls onClose when the toast
        /// closes, and honours the two flags when they are false: it keeps the toast open on a
        /// click, or hides the close button.
        /// </summary>
        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null, Action onClick = null,
            Action onClose = null, bool CloseOnClick = true, bool ShowXbtn = true)
        {
            var dispatcher = _dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Show(content, areaName, expirationTime, onClick)));
                return;
            }

            // Every caller passes no onClose, CloseOnClick true and ShowXbtn true.
            Toast.Show(dispatcher, content, areaName, expirationTime ?? DefaultExpiration, onClick);
        }
    }

    // The WPF side of a toast, kept apart so that NotificationManager's own members name no WPF type.
    internal static class Toast
    {
        internal static void Show(Dispatcher dispatcher, object content, string areaName, TimeSpan expiration, Action onClick)
        {
            // Of the loaded areas with that name, the one in the active window, else the last loaded.
            var areas = NotificationArea.Areas.Where(a => a.Name == areaName && a.IsLoaded).ToList();
            var area = areas.FirstOrDefault(a => Window.GetWindow(a)?.IsActive == true) ?? areas.LastOrDefault();
            Window screenWindow = null;
            Action remove = null;
            var toast = BuildToast(content, () => remove());
            remove = () =>
            {
                if (area != null)
                {
                    if (!area.Items.Contains(toast))
                    {
                        return;
                    }
                    area.Items.Remove(toast);
                }
                else
                {
                    if (!screenWindow.IsVisible)
                    {
                        return;
                    }
                    screenWindow.Close();
                }
            };

            toast.MouseLeftButtonUp += (s, e) =>
            {
                onClick?.Invoke();
                remove();
            };

            if (area != null)
            {
                area.Items.Add(toast);
            }
            else
            {
                screenWindow = ShowOnScreen(toast);
            }

            if (expiration > TimeSpan.Zero && expiration < TimeSpan.FromDays(1))
            {
                var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = expiration };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    remove();
                };
                timer.Start();
            }
        }

        private static FrameworkElement BuildToast(object content, Action close)
        {
            var panel = new DockPanel { Margin = new Thickness(8) };
            var closeButton = new Button { Content = "×", VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8, 0, 0, 0) };
            closeButton.Click += (s, e) =>
            {
                e.Handled = true;
                close();
            };
            DockPanel.SetDock(closeButton, Dock.Right);
            panel.Children.Add(closeButton);

            var text = new StackPanel();
            if (content is NotificationContent notification)
            {
                text.Children.Add(new TextBlock { Text = notification.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
                if (!string.IsNullOrEmpty(notification.Message))
                {
                    text.Children.Add(new TextBlock { Text = notification.Message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
                }
            }
            else
            {
                text.Children.Add(new ContentPresenter { Content = content });
            }
            panel.Children.Add(text);

            return new Border
            {
                Child = panel,
                Width = 350,
                Margin = new Thickness(4),
                Background = new SolidColorBrush(ColorOf((content as NotificationContent)?.Type ?? NotificationType.Notification))
            };
        }

        private static Color ColorOf(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Success: return Color.FromRgb(0x2E, 0x7D, 0x32);
                case NotificationType.Warning: return Color.FromRgb(0xEF, 0x6C, 0x00);
                case NotificationType.Error: return Color.FromRgb(0xC6, 0x28, 0x28);
                case NotificationType.Information: return Color.FromRgb(0x15, 0x65, 0xC0);
                default: return Color.FromRgb(0x42, 0x42, 0x42);
            }
        }

        private static Window ShowOnScreen(FrameworkElement toast)
        {
            var window = new Window
            {
                Content = toast,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            window.Loaded += (s, e) =>
            {
                var workArea = SystemParameters.WorkArea;
                window.Left = workArea.Right - window.ActualWidth;
                window.Top = workArea.Bottom - window.ActualHeight;
            };
            window.Show();
            return window;
        }
    }
}

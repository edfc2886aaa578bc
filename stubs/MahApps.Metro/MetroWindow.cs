// Stand-in for MahApps.Metro: a plain WPF Window that lays its Flyouts over its content.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));

        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            SetResourceReference(ForegroundProperty, "MahApps.Brushes.ThemeForeground");
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        // After the XAML has set Content and Flyouts, both go into one grid with the flyouts on top.
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (Flyouts != null && Flyouts.Parent == null)
            {
                var content = Content;
                Content = null;
                var host = new Grid();
                if (content is UIElement element)
                {
                    host.Children.Add(element);
                }
                else if (content != null)
                {
                    host.Children.Add(new ContentPresenter { Content = content });
                }
                host.Children.Add(Flyouts);
                Content = host;
            }
        }
    }
}

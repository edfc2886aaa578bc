// Stand-in for MahApps.Metro: a panel docked to one window edge, shown while IsOpen, optionally closing itself after AutoCloseInterval ms.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Flyout)d).OnIsOpenChanged()));

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Position), typeof(Flyout),
                new PropertyMetadata(Position.Left, (d, e) => ((Flyout)d).ApplyPosition()));

        public static readonly DependencyProperty IsAutoCloseEnabledProperty =
            DependencyProperty.Register(nameof(IsAutoCloseEnabled), typeof(bool), typeof(Flyout), new PropertyMetadata(false));

        public static readonly DependencyProperty AutoCloseIntervalProperty =
            DependencyProperty.Register(nameof(AutoCloseInterval), typeof(long), typeof(Flyout), new PropertyMetadata(5000L));

        private DispatcherTimer _autoCloseTimer;

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            ApplyPosition();
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool IsAutoCloseEnabled
        {
            get { return (bool)GetValue(IsAutoCloseEnabledProperty); }
            set { SetValue(IsAutoCloseEnabledProperty, value); }
        }

        public long AutoCloseInterval
        {
            get { return (long)GetValue(AutoCloseIntervalProperty); }
            set { SetValue(AutoCloseIntervalProperty, value); }
        }

        /// <summary>
        /// Unlike MahApps.Metro, which slides a flyout in and out with an animation, this stub only
        /// switches Visibility at once.
        /// </summary>
        private void OnIsOpenChanged()
        {
            Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;
            _autoCloseTimer?.Stop();
            if (IsOpen && IsAutoCloseEnabled)
            {
                _autoCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(AutoCloseInterval) };
                _autoCloseTimer.Tick += (s, e) =>
                {
                    _autoCloseTimer.Stop();
                    SetCurrentValue(IsOpenProperty, false);
                };
                _autoCloseTimer.Start();
            }
        }

        /// <summary>
        /// Top is not docked here: it stretches both ways and so fills the host, unlike
        /// MahApps.Metro, which docks a Top flyout to the upper edge.
        /// </summary>
        private void ApplyPosition()
        {
            HorizontalAlignment = Position == Position.Left ? HorizontalAlignment.Left
                : Position == Position.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            VerticalAlignment = Position == Position.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
        }
    }
}

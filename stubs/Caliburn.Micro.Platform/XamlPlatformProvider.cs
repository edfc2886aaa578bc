// Stand-in for Caliburn.Micro (WPF platform): runs UI-thread work on the WPF dispatcher and closes a screen's window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action) => _dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action) =>
            _dispatcher.CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();

        public void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Unlike Caliburn.Micro, which skips views it generated itself, this stub returns the view
        /// it is given unchanged.
        /// </summary>
        public object GetFirstNonGeneratedView(object view) => view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is FrameworkElement element && !element.IsLoaded)
            {
                RoutedEventHandler loaded = null;
                loaded = (s, e) => { element.Loaded -= loaded; handler(element); };
                element.Loaded += loaded;
            }
            else
            {
                handler(view);
            }
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is FrameworkElement element)
            {
                EventHandler updated = null;
                updated = (s, e) => { element.LayoutUpdated -= updated; handler(element); };
                element.LayoutUpdated += updated;
            }
        }

        public Func<System.Threading.CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return token =>
            {
                var window = views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).FirstOrDefault(w => w != null);
                if (window != null)
                {
                    // Setting DialogResult closes a dialog; a window not shown as a dialog refuses it and is closed.
                    try
                    {
                        if (dialogResult != null)
                        {
                            window.DialogResult = dialogResult;
                            return Task.CompletedTask;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    window.Close();
                }
                return Task.CompletedTask;
            };
        }
    }
}

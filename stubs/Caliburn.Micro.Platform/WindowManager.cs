// Stand-in for Caliburn.Micro (WPF platform): shows a view model's view (found by ViewLocator) in a window.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        public WindowManager()
        {
            if (PlatformProvider.Current is DefaultPlatformProvider)
            {
                PlatformProvider.Current = new XamlPlatformProvider();
            }
        }

        public async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, true, context);
            return window.ShowDialog();
        }

        public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, false, context);
            window.Show();
        }

        /// <summary>
        /// Unlike Caliburn.Micro, which wraps a view that is not a Window in a new window and
        /// applies the settings dictionary, this stub casts the view to Window and ignores
        /// settings.
        /// </summary>
        protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context)
        {
            // Every view the project shows through the window manager is a window.
            var window = (Window)ViewLocator.LocateForModel(rootModel);

            if (isDialog && window.Owner == null)
            {
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                if (owner != null && owner != window)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }

            ViewModelBinder.Bind(rootModel, window, context);

            if (rootModel is IDeactivate deactivate)
            {
                window.Closed += async (s, e) => await deactivate.DeactivateAsync(true);
            }

            if (rootModel is IActivate activate)
            {
                await activate.ActivateAsync();
            }

            return window;
        }
    }
}

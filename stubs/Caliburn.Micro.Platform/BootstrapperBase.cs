// Stand-in for Caliburn.Micro (WPF platform): starts the application's root view model in a window.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private bool _isInitialized;

        /// <summary>
        /// Unlike Caliburn.Micro, this Initialize registers no assemblies for view lookup and hooks
        /// only Startup, not Exit or unhandled dispatcher exceptions.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            if (Application.Current != null)
            {
                Application.Current.Startup += OnStartup;
            }

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key) =>
            Activator.CreateInstance(service == typeof(IWindowManager) ? typeof(WindowManager) : service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected Task DisplayRootViewForAsync<TViewModel>() =>
            IoC.Get<IWindowManager>().ShowWindowAsync(IoC.GetInstance(typeof(TViewModel), null));
    }
}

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

        protected Application Application { get; private set; }

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            Application = Application.Current;
            if (Application != null)
            {
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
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

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected async Task DisplayRootViewForAsync(Type viewModelType, IDictionary<string, object> settings = null)
        {
            var viewModel = IoC.GetInstance(viewModelType, null);
            var windowManager = IoC.Get<IWindowManager>();
            await windowManager.ShowWindowAsync(viewModel, null, settings);
        }

        protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null) =>
            DisplayRootViewForAsync(typeof(TViewModel), settings);
    }
}

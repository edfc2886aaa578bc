using Caliburn.Micro;
using NoteBuilder.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace NoteBuilder
{
    /// <summary>
    /// Registers the event aggregator and window manager and shows the template editor. The
    /// add-in starts the program with the template path as its only argument; an empty argument
    /// keeps the stored template.
    /// </summary>
    public class Bootstrapper : BootstrapperBase
    {
        private readonly SimpleContainer _container = new SimpleContainer();

        public Bootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            _container.Singleton<IWindowManager, WindowManager>();
            _container.Singleton<IEventAggregator, EventAggregator>();
            _container.PerRequest<BuilderViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return _container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0 && e.Args[0] != "")
            {
                Properties.Settings.Default.StoredTemplatePath = e.Args[0];
                Properties.Settings.Default.Save();
            }
            await DisplayRootViewForAsync<BuilderViewModel>();
        }
    }
}

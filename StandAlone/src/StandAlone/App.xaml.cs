using Serilog;
using System.Reflection;
using System.Windows;

namespace StandAlone
{
    /// <summary>
    /// Sets up the log that MainViewModel reads from Log.Logger before MainWindow opens.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Logger = DrawingNotes.EventLogger.CreateLogger(Assembly.GetExecutingAssembly().GetName().Name);
            base.OnStartup(e);
        }
    }
}

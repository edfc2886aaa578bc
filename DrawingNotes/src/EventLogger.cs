/*
 * Builds a Serilog logger that writes to a text file and a JSON file under a per-application
 * folder, with the level read from the executable's App.config. It also adds warning and error
 * extension methods that push the exception's line number into the log context, write the entry
 * and then flush the static Log logger. CreateLogger must run before the paths are set, since they
 * are static and reassigned on each call.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using ILogger = Serilog.ILogger;
using Serilog;
using Serilog.Configuration;
using Serilog.Context;
using Serilog.Events;
using Serilog.Formatting.Compact;

namespace DrawingNotes
{
    public static class EventLogger
    {
        /// <summary>
        /// Log folders sit under the user's local application data, one subfolder per application
        /// name.
        /// </summary>
        private static readonly string baseLogPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DordaFen";
        private static string _applicationName;
        private static string _txtLogPath;
        private static string _jsonLogPath;
        
        // general logging
        private const string LogOutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";
        /// <summary>
        /// Public message text that callers can reuse for generic error entries.
        /// </summary>
        public const string standardErrorMessage = "An error occurred";

        public static ILogger CreateLogger(string applicationName)
        {
            _applicationName = applicationName;
            _txtLogPath = Path.Combine(baseLogPath, _applicationName, "log.txt");
            _jsonLogPath = Path.Combine(baseLogPath, _applicationName, "log.json");

            Configuration confManager = null;
            try
            {   // open App.config of executable
                confManager = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            catch (Exception) { }

            string levelString = "";
            if (confManager != null && confManager.HasFile)
            {
                try
                {
                    // If the LogLevel key is absent, the indexer yields null and reading Value
                    // throws; the catch leaves levelString empty.
                    levelString = confManager.AppSettings.Settings["LogLevel"].Value;
                }
                catch { }
            }

            LogEventLevel logLevel = LogEventLevel.Information;
            // Only DEBUG or VERBOSE, in any letter case, change the level, so an empty or unknown
            // value such as "Warning" keeps Information.
            switch (levelString.ToUpper())
            {
                case "DEBUG":
                    logLevel = LogEventLevel.Debug;
                    break;
                case "VERBOSE":
                    logLevel = LogEventLevel.Verbose;
                    break;
            }

            CompactJsonFormatter formatter = new CompactJsonFormatter(null);

            ILogger log;
            // Each sink filters by its own restrictedToMinimumLevel, while the logger minimum is
            // Verbose so nothing is dropped before the sinks. The text log rolls daily and keeps
            // 10 files, and the JSON log never rolls. Both are capped at 1024*1024*1024 =
            // 1,073,741,824 bytes, and shared allows several processes to write to them.
            log = new LoggerConfiguration()
                    .WriteTo.File(_txtLogPath, restrictedToMinimumLevel: logLevel, LogOutputTemplate, null
                        , fileSizeLimitBytes: 1024 * 1024 * 1024, buffered: false, flushToDiskInterval: default
                        , rollingInterval: RollingInterval.Day, shared: true, retainedFileCountLimit: 10
                        , encoding: null, hooks: default, levelSwitch: default)
                    .WriteTo.File(formatter, _jsonLogPath, restrictedToMinimumLevel: logLevel
                        , fileSizeLimitBytes: 1024 * 1024 * 1024, buffered: false, flushToDiskInterval: default
                        , rollingInterval: RollingInterval.Infinite, shared: true, retainedFileCountLimit: 31
                        , encoding: null, hooks: default, levelSwitch: default)
                    .MinimumLevel.Verbose()
                    .CreateLogger();

            return log;
        } 

        public static void LogWarning(this ILogger logger, Exception ex, string message)
        {
            LogContext.PushProperty("LineNumber", GetLineNum(ex));
            logger.Warning(ex, message);

            Log.CloseAndFlush();
        }

        public static void LogError(this ILogger logger, Exception ex, string message)
        {
            LogContext.PushProperty("LineNumber", GetLineNum(ex));
            logger.Error(ex, message);

            Log.CloseAndFlush();
        }

        /// <summary>
        /// Returns 0 when there is no exception or no frame, and frame 0 is the point where the
        /// exception was thrown. GetFileLineNumber also returns 0 when no symbol file is available.
        /// </summary>
        private static int GetLineNum(Exception ex)
        {
            if (ex == null) { return 0; }
            // Get stack trace for the exception with source file information
            var st = new StackTrace(ex, true);
            // Get the top stack frame
            var frame = st.GetFrame(0);
            if (frame == null) { return 0; }
            // Get the line number from the stack frame
            var line = frame.GetFileLineNumber();
            return line;
        }
    }
}

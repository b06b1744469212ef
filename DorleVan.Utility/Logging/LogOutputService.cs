// Replacement of the project's own missing DorleVan.Utility library: LogOutputService, written from its callers.
using Genesis.Logging;

namespace DorleVan.Utility.Logging
{
    /// <summary>
    /// Sets up the app's log output: exceptions that nobody observes are written to the log too.
    /// </summary>
    public static class LogOutputService
    {
        private static readonly ILogger Logger = LoggerService.GetLogger(typeof(LogOutputService));
        private static int _isInitialized;

        public static void Initialize()
        {
            if (Interlocked.Exchange(ref _isInitialized, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                Logger.Error(e.ExceptionObject as Exception, "Unhandled exception");
            TaskScheduler.UnobservedTaskException += (_, e) =>
                Logger.Error(e.Exception, "Unobserved task exception");
            Logger.Info("Log output initialized");
        }
    }
}

// Stand-in for Genesis.Logging's logging extensions (package not served): level methods, Perf blocks, this.GetLogger().
using System.Diagnostics;

namespace Genesis.Logging
{
    public static class LoggerExtensions
    {
        public static void Debug(this ILogger logger, string message) => logger.Log(LogLevel.Debug, message);

        public static void Info(this ILogger logger, string message) => logger.Log(LogLevel.Info, message);

        public static void Warn(this ILogger logger, string message) => logger.Log(LogLevel.Warn, message);

        public static void Warn(this ILogger logger, Exception exception, string message) => logger.Log(LogLevel.Warn, message, exception);

        public static void Warn(this ILogger logger, string message, Exception exception) => logger.Log(LogLevel.Warn, message, exception);

        public static void Warn(this ILogger logger, Exception exception, string format, params object[] args) => logger.Log(LogLevel.Warn, string.Format(format, args), exception);

        public static void Error(this ILogger logger, Exception exception, string message) => logger.Log(LogLevel.Error, message, exception);

        /// <summary>
        /// Times the block up to Dispose and logs the message with the elapsed milliseconds.
        /// </summary>
        public static IDisposable Perf(this ILogger logger, string format, params object[] args)
        {
            var message = args.Length == 0 ? format : string.Format(format, args);
            return new PerfBlock(logger, message);
        }

        public static ILogger GetLogger(this object instance) => LoggerService.GetLogger(instance.GetType());

        public static ILogger Logger(this object instance) => LoggerService.GetLogger(instance.GetType());

        private sealed class PerfBlock(ILogger logger, string message) : IDisposable
        {
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public void Dispose()
            {
                _stopwatch.Stop();
                logger.Log(LogLevel.Perf, $"{message} took {_stopwatch.ElapsedMilliseconds} ms");
            }
        }
    }
}

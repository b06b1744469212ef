// Stand-in for Genesis.Logging's LoggerService (package not served): hands out loggers that write to stderr.
namespace Genesis.Logging
{
    public interface ILoggerService
    {
        ILogger GetLogger(string name);

        ILogger GetLogger(Type type);
    }

    public static class LoggerService
    {
        public static ILoggerService Current { get; } = new ConsoleLoggerService();

        public static ILogger GetLogger(string name) => Current.GetLogger(name);

        public static ILogger GetLogger(Type type) => Current.GetLogger(type);

        private sealed class ConsoleLoggerService : ILoggerService
        {
            public ILogger GetLogger(string name) => new ConsoleLogger(name);

            public ILogger GetLogger(Type type) => new ConsoleLogger(type.ToString());
        }

        private sealed class ConsoleLogger(string name) : ILogger
        {
            private static readonly object Gate = new();

            public string Name { get; } = name;

            public void Log(LogLevel level, string message, Exception exception = null)
            {
                var line = $"{DateTime.Now:HH:mm:ss.fff} {level.ToString().ToUpperInvariant(),-5} [{Name}] {message}";
                if (exception != null)
                {
                    line += Environment.NewLine + exception;
                }
                lock (Gate)
                {
                    Console.Error.WriteLine(line);
                }
            }
        }
    }
}

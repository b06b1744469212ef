// Stand-in for Genesis.Logging's ILogger (package not served): a named log that writes one line per entry.
namespace Genesis.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Perf,
        Warn,
        Error,
    }

    public interface ILogger
    {
        string Name { get; }

        void Log(LogLevel level, string message, Exception exception = null);
    }
}

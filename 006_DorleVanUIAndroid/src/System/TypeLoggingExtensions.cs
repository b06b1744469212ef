using Genesis.Logging;

namespace System;

/// <summary>
/// Logging in the name of a type, e.g. typeof(BookmarksViewModel).Perf() around its creation.
/// </summary>
public static class TypeLoggingExtensions
{
    public static IDisposable Perf(this Type type) =>
        LoggerService.GetLogger(type).Perf($"Create {type.FullName}");

    public static void Warn(this Type type, Exception exception, string message) =>
        LoggerService.GetLogger(type).Warn(exception, message);
}

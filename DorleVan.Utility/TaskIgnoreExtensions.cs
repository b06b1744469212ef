// Replacement of the project's own missing DorleVan.Utility library: Task.Ignore, written from its callers.
using Genesis.Logging;

namespace System
{
    public static class TaskIgnoreExtensions
    {
        private static readonly ILogger Logger = LoggerService.GetLogger(typeof(TaskIgnoreExtensions));

        /// <summary>
        /// Lets the task run without waiting for it; its exception is logged.
        /// </summary>
        public static void Ignore(this Task task) =>
            task?.ContinueWith(
                t => Logger.Error(t.Exception, "Exception in an ignored task"),
                TaskContinuationOptions.OnlyOnFaulted);
    }
}

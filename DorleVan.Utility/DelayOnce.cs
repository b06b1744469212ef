// Replacement of the project's own missing DorleVan.Utility library: DelayOnce, written from its callers.
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace DorleVan
{
    /// <summary>
    /// Runs an action once after a short delay on the main thread. Further calls for the same owner
    /// while one is pending are dropped.
    /// </summary>
    public static class DelayOnce
    {
        private static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(250);
        private static readonly ConditionalWeakTable<object, object> Pending = new();

        public static void Do(object owner, Action action)
        {
            if (!Pending.TryAdd(owner, null))
            {
                return;
            }

            RxApp.MainThreadScheduler.Schedule(Delay, () =>
            {
                Pending.Remove(owner);
                action();
            });
        }
    }
}

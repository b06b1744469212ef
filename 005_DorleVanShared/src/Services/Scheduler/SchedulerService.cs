/*
 * Builds the app's Rx schedulers once, at construction. The main-thread and task-pool schedulers
 * come from ReactiveUI's RxApp, and five are separate EventLoopSchedulers, each running its queued
 * work in order on one dedicated thread. The PDF scheduler uses the default task pool, and every
 * scheduler is wrapped with LogExceptions.
 */
using System.Reactive.Concurrency;

using ReactiveUI;

namespace DorleVan.Shared.Services.Scheduler {
    public sealed class SchedulerService : ISchedulerService {
        public SchedulerService() {
            MainScheduler = RxApp.MainThreadScheduler.LogExceptions();
            BindingScheduler = new EventLoopScheduler().LogExceptions();
            RealmScheduler = new EventLoopScheduler().LogExceptions();
            IOScheduler = new EventLoopScheduler().LogExceptions();
            TaskPoolScheduler = RxApp.TaskpoolScheduler.LogExceptions();
            CellScheduler = new EventLoopScheduler().LogExceptions();
            // DisableOptimizations hides the task pool's extra scheduling interfaces, such as
            // long-running and periodic work, so Rx operators fall back to plain Schedule calls.
            PdfScheduler = System.Reactive.Concurrency.TaskPoolScheduler.Default.DisableOptimizations().LogExceptions();
            DisposeScheduler = new EventLoopScheduler().LogExceptions();
        }

        public IScheduler MainScheduler { get; }
        public IScheduler BindingScheduler { get; }
        public IScheduler RealmScheduler { get; }
        public IScheduler IOScheduler { get; }
        public IScheduler TaskPoolScheduler { get; }
        public IScheduler CellScheduler { get; }
        public IScheduler PdfScheduler { get; }
        public IScheduler DisposeScheduler { get; }
    }
}

/*
 * Builds one set of Rx schedulers for the app, each wrapped by LogExceptions. Main and task-pool
 * work reuse ReactiveUI's schedulers. Binding, realm, IO, cell and dispose work each get their own
 * EventLoopScheduler, a dedicated thread that runs its items in order.
 */
using System.Reactive.Concurrency;
using DorleVan.Contracts.Services.Scheduler;
using ReactiveUI;

namespace DorleVan.Services.Scheduler
{
    public sealed class SchedulerService : ISchedulerService
    {
        public SchedulerService()
        {
            MainScheduler = RxApp.MainThreadScheduler.LogExceptions();
            BindingScheduler = new EventLoopScheduler().LogExceptions();
            RealmScheduler = new EventLoopScheduler().LogExceptions();
            IOScheduler = new EventLoopScheduler().LogExceptions();
            TaskPoolScheduler = RxApp.TaskpoolScheduler.LogExceptions();
            CellScheduler = new EventLoopScheduler().LogExceptions();
            // PDF work runs on the default task pool with DisableOptimizations, which hides the
            // pool's long-running and stopwatch extensions from Rx operators.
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

/*
 * Supplies named Rx schedulers from one place: main, binding, Realm, IO, task pool, cell, PDF and
 * dispose.
 */
using System.Reactive.Concurrency;

namespace DorleVan.Shared.Services.Scheduler
{
    public interface ISchedulerService
    {
        IScheduler MainScheduler { get; }

        IScheduler BindingScheduler { get; }

        IScheduler RealmScheduler { get; }

        IScheduler IOScheduler { get; }

        IScheduler TaskPoolScheduler { get; }

        IScheduler CellScheduler { get; }

        IScheduler PdfScheduler { get; }

        IScheduler DisposeScheduler { get; }
    }
}

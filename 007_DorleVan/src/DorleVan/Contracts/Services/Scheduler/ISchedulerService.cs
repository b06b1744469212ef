/*
 * Gathers eight Rx IScheduler instances under role names such as main, binding, IO, task pool and
 * dispose, so callers request the scheduler to run on from this service.
 */
using System.Reactive.Concurrency;

namespace DorleVan.Contracts.Services.Scheduler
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

/*
 * Exposes scheduler instances taken from the registered ISchedulerService. The static constructor
 * runs on first access to any property, so the service must already be registered in Splat's
 * locator by then. Each value is captured once.
 */
using System.Reactive.Concurrency;
using DorleVan.Contracts.Services.Scheduler;
using Splat;

namespace DorleVan.UI.Utils
{
    public static class Schedulers
    {
        public static IScheduler MainScheduler { get; }
        public static IScheduler PdfScheduler { get; }
        public static IScheduler BindingScheduler { get; }
        public static IScheduler TaskPoolScheduler { get; }

        static Schedulers()
        {
            var schedulerService = Locator.Current.GetService<ISchedulerService>();
            MainScheduler = schedulerService.MainScheduler;
            PdfScheduler = schedulerService.PdfScheduler;
            BindingScheduler = schedulerService.BindingScheduler;
            TaskPoolScheduler = schedulerService.TaskPoolScheduler;
        }
    }
}

/*
 * Exposes the four schedulers of the registered scheduler service as static properties.
 */
using System.Reactive.Concurrency;
using DorleVan.Shared.Services.Scheduler;
using Splat;

namespace DorleVan.Shared.Utils
{
    public static class Schedulers
    {
        /// <summary>
        /// Runs on the first access to any property, so the ISchedulerService must be registered
        /// with Splat by then. The values never change afterwards.
        /// </summary>
        static Schedulers()
        {
            var schedulerService = Locator.Current.GetService<ISchedulerService>();
            MainScheduler = schedulerService.MainScheduler;
            PdfScheduler = schedulerService.PdfScheduler;
            BindingScheduler = schedulerService.BindingScheduler;
            TaskPoolScheduler = schedulerService.TaskPoolScheduler;
        }

        public static IScheduler MainScheduler { get; }
        public static IScheduler PdfScheduler { get; }
        public static IScheduler BindingScheduler { get; }
        public static IScheduler TaskPoolScheduler { get; }
    }
}

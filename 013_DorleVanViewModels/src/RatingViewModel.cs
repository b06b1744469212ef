/*
 * Defines the rating view model, which adds nothing beyond the base class and its binding
 * scheduler.
 */
using System.Reactive.Concurrency;
using DorleVan.Contracts.ViewModels;

namespace DorleVan.ViewModels
{
    public class RatingViewModel : ViewModelBase, IRatingViewModel
    {
        public RatingViewModel(IScheduler? bindingScheduler = null)
            : base(bindingScheduler)
        {
        }
    }
}

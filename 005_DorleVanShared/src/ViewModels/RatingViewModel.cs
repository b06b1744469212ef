/*
 * A rating view model with no members that only passes an optional binding scheduler to its base.
 */
using System.Reactive.Concurrency;

namespace DorleVan.Shared.ViewModels;

public class RatingViewModel : ViewModelBase, IRatingViewModel
{
    public RatingViewModel(IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
    }
}

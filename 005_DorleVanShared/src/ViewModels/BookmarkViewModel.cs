/*
 * Wraps one bookmark with its list position and a selectable child view model. The constructor
 * schedules Initialize on the binding scheduler, and Dispose schedules its work there too, so
 * disposal happens later on that scheduler rather than during the call.
 */
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Services.Scheduler;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public class BookmarkViewModel : ViewModelBaseWithoutActivation, IBookmarkViewModel
{
    private readonly IScheduler _bindingScheduler;

    public BookmarkViewModel(
        Bookmark bookmark,
        int index,
        ISelectableViewModel selectableViewModel,
        IScheduler bindingScheduler = null
    )
    {
        Bookmark = bookmark;
        Index = index;
        SelectableViewModel = selectableViewModel;
        // When no scheduler is passed in, the binding scheduler of the scheduler service from
        // Splat's locator is used.
        _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>()!.BindingScheduler;
        _bindingScheduler.Schedule(Initialize);
    }

    public int Index { get; }

    [Reactive] public Bookmark Bookmark { get; private set; }
    [Reactive] public ISelectableViewModel SelectableViewModel { get; private set; }

    protected override void Dispose(bool disposing)
    {
        // The child is disposed before the base cleanup, and both run together in one scheduled
        // action.
        _bindingScheduler.Schedule(() =>
        {
            SelectableViewModel.Dispose();
            base.Dispose(disposing);
        });
    }
}

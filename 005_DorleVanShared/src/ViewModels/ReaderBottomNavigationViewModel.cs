/*
 * Drives a reader's bottom navigation for one edition. Each of the three show methods pushes a
 * view type into a private subject and then records an analytics event tagged with the edition id.
 * Dependencies that are not passed in are resolved from the Splat locator. A message-bus signal
 * for closing the sliding view container is exposed as a unit stream, and disposal cancels the
 * selection mode.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Selection;
using ReactiveUI;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ReaderBottomNavigationViewModel : ViewModelBase, IReaderBottomNavigationViewModel
{
    private readonly long _editionId;
    private readonly IAnalyticsService _analyticsService;
    /// <summary>
    /// A plain Subject, so later subscribers do not see view types emitted before they subscribed.
    /// </summary>
    private readonly ISubject<ViewType> _selectedViewTypeSubject;

    public ReaderBottomNavigationViewModel(long editionId,
                                           IMessageBus? messageBus = null,
                                           IAnalyticsService? analyticsService = null,
                                           ISelectionModeService? selectionModeService = null,
                                           IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
        _editionId = editionId;
        messageBus ??= Locator.Current.GetService<IMessageBus>();
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
        SelectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();
        // Each close signal is mapped to Unit, so listeners learn only that a close was requested.
        CloseSlidingViewContainerSignals = messageBus.Listen<Models.Signals.CloseSlidingViewContainerSignal>()
            .ToSignal();
        _selectedViewTypeSubject = new Subject<ViewType>();

        // Runs after every field is assigned, so anything it reaches can use the services and the
        // subject.
        Initialize();
    }

    public void OnShowPages()
    {
        // The subject is notified before tracking, so an exception from a subscriber skips the
        // analytics call.
        _selectedViewTypeSubject.OnNext(ViewType.Pages);
        _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.ReaderShowPages(_editionId));
    }

    public void OnShowSearch()
    {
        _selectedViewTypeSubject.OnNext(ViewType.Search);
        _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.ReaderShowSearch(_editionId));
    }

    public void OnShowBookmarks()
    {
        _selectedViewTypeSubject.OnNext(ViewType.Bookmarks);
        _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.ReaderShowBookmarks(_editionId));
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal runs first, then the selection mode service is told to cancel.
        base.Dispose(disposing);
        SelectionModeService.Cancel();
    }

    public IObservable<Unit> CloseSlidingViewContainerSignals { get; }
    public ISelectionModeService SelectionModeService { get; }

    /// <summary>
    /// Private, so code outside the class cannot name the values pushed into the subject.
    /// </summary>
    private enum ViewType
    {
        Pages,
        Search,
        Bookmarks,
        ImageGallery,
    }
}

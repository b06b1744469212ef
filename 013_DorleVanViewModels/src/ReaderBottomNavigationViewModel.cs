/*
 * Drives the reader's bottom navigation for one edition. Each OnShow method pushes the chosen view
 * type into a private subject and then records an analytics event tagged with the edition id.
 * Dependencies passed as null are resolved from the Splat service locator in the constructor. The
 * constructor also exposes close signals from the message bus, and it calls Initialize last.
 * Disposing cancels the selection mode service.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Models.Analytics;
using DorleVan.Models.Signals;
using ReactiveUI;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class ReaderBottomNavigationViewModel : ViewModelBase, IReaderBottomNavigationViewModel
    {
        /// <summary>
        /// Edition id attached to every analytics event this view model tracks.
        /// </summary>
        private readonly long _editionId;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISubject<ViewType> _selectedViewTypeSubject;

        public ReaderBottomNavigationViewModel(
            long editionId,
            IMessageBus? messageBus = null,
            IAnalyticsService? analyticsService = null,
            ISelectionModeService? selectionModeService = null,
            IScheduler? bindingScheduler = null)
            : base(bindingScheduler)
        {
            _editionId = editionId;

            messageBus ??= Splat.Locator.Current.GetService<IMessageBus>();
            _analyticsService = analyticsService ?? Splat.Locator.Current.GetService<IAnalyticsService>();
            SelectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();

            // Each CloseSlidingViewContainerSignal published on the message bus surfaces through
            // this property as a Unit stream.
            CloseSlidingViewContainerSignals = messageBus.Listen<CloseSlidingViewContainerSignal>().ToSignal();

            _selectedViewTypeSubject = new Subject<ViewType>();

            // Called last, so all fields and properties are already assigned.
            Initialize();
        }

        public void OnShowPages()
        {
            // The view type is emitted before the analytics call, so subscribers see the switch
            // even if tracking throws.
            _selectedViewTypeSubject.OnNext(ViewType.Pages);
            _analyticsService.TrackEvent(AnalyticsEvents.ReaderShowPages(_editionId));
        }

        public void OnShowSearch()
        {
            _selectedViewTypeSubject.OnNext(ViewType.Search);
            _analyticsService.TrackEvent(AnalyticsEvents.ReaderShowSearch(_editionId));
        }

        public void OnShowBookmarks()
        {
            _selectedViewTypeSubject.OnNext(ViewType.Bookmarks);
            _analyticsService.TrackEvent(AnalyticsEvents.ReaderShowBookmarks(_editionId));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Runs after base disposal, so any selection in progress ends when the navigation goes
            // away.
            SelectionModeService.Cancel();
        }

        public IObservable<Unit> CloseSlidingViewContainerSignals { get; }
        public ISelectionModeService SelectionModeService { get; }

        private enum ViewType
        {
            Pages,
            Search,
            Bookmarks,
            ImageGallery
        }
    }
}

/*
 * Shows the image widgets of one edition as pages and tracks which page is current and what
 * caption it has. When the view is activated, the widgets are loaded into ImageWidgets. A start
 * position is worked out from the widget the gallery was opened with. Positions the view supplies
 * through SelectedPagePosition then drive CurrentPagePosition. Position and list together pick
 * SelectedWidget, whose Description becomes Caption. The Init methods run in dependency order,
 * each one feeding the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Analytics;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.ViewModels
{
    public sealed class ImageGalleryViewModel : ViewModelBase, IImageGalleryViewModel
    {
        private readonly long _editionId;
        /// <summary>
        /// Widget the gallery was opened on; when null, no start position is computed.
        /// </summary>
        private readonly Widget _widget;

        private readonly IAnalyticsService _analyticsService;
        private readonly IDownloadService _downloadService;
        private readonly INavigationService _navigationService;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IAnalyticsEventTimer _analyticsEventTimer;

        private readonly IMessageBus _messageBus;

        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _bindingScheduler;

        [Reactive]
        public bool ShowProgressIndicator { get; private set; } = true;

        /// <summary>
        /// Only read through WhenAnyObservable, so assigning a new observable switches to that
        /// source.
        /// </summary>
        [Reactive]
        public IObservable<int> SelectedPagePosition { private get; set; }

        [ObservableAsProperty]
        public int CurrentPagePosition { get; }

        [ObservableAsProperty]
        public string Caption { get; }

        [ObservableAsProperty]
        public IList<Widget> ImageWidgets { get; }

        /// <summary>
        /// Private selection that feeds Caption and the reader analytics events.
        /// </summary>
        [ObservableAsProperty]
        private Widget SelectedWidget { get; }

        /// <summary>
        /// Any dependency passed as null is resolved from Splat's Locator, and both schedulers then
        /// come from ISchedulerService.
        /// </summary>
        public ImageGalleryViewModel(long editionId,
                                     Widget widget = null,
                                     IAnalyticsService analyticsService = null,
                                     IDownloadService downloadService = null,
                                     INavigationService navigationService = null,
                                     IWidgetsRepository widgetsRepository = null,
                                     IAnalyticsEventTimer analyticsEventTimer = null,
                                     IMessageBus messageBus = null,
                                     IScheduler mainScheduler = null,
                                     IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            _editionId = editionId;
            _widget = widget;

            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
            _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();

            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();

            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            Initialize();
        }

        private IObservable<AnalyticsEvent> GetAnalyticsEvents(AnalyticsEventType type)
        {
            switch (type)
            {
                // Each newly selected widget yields an end event (with the new widget's type) and
                // then a begin event. Skip(1) drops the first end event, so the first selection W1
                // emits only Begin(W1), and a later W2 emits End(W2.Type) and Begin(W2).
                case AnalyticsEventType.ReaderVersion3:
                    return this
                        .WhenAnyValue(x => x.SelectedWidget)
                        .WhereNotNull()
                        .SelectMany(x => new[]
                        {
                            AnalyticsEvents.EndTimedReaderOpenWidget(x.Type),
                            AnalyticsEvents.BeginTimedReaderOpenWidget(x)
                        })
                        .Skip(1);
                default:
                    return Observable.Return(AnalyticsEvents.EndTimedReaderOpenWidget(_widget.Type));
            }
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitImageWidgetsProperty(disposables);
            InitCurrentPagePositionProperty(disposables);
            InitSelectedWidgetProperty(disposables);
            InitCaptionProperty(disposables);

            // The event timer is started on every activation and stopped with the activation's
            // disposables.
            _analyticsEventTimer
                   .Begin()
                   .DisposeWith(disposables);
        }

        private void InitImageWidgetsProperty(CompositeDisposable disposables)
        {
            // The progress flag is cleared on the main scheduler after each load. The Where drops
            // a list equal item by item to the current one, so reloads that change nothing do not
            // re-run the selection chain. Passing the current value as initialValue keeps the list
            // across reactivations.
            _widgetsRepository
                .GetWidgets(_editionId, "image", "remote_image")
                .Do(_ => Scheduler.Schedule(_mainScheduler, () => ShowProgressIndicator = false))
                .Where(x => ImageWidgets == null || !x.SequenceEqual(ImageWidgets))
                .ToPropertyEx(this, x => x.ImageWidgets, initialValue: ImageWidgets)
                .DisposeWith(disposables);
        }

        private void InitCurrentPagePositionProperty(CompositeDisposable disposables)
        {
            // Computed only when an opening widget exists and the position is still 0. It waits
            // for the first non-empty list and copies it into a List so FindIndex can search by
            // Id. A miss gives -1.
            var initialPositionSignal = Observable
                                       .Return(_widget)
                                       .Where(x => x != null && CurrentPagePosition == 0)
                                       .SelectMany(
                                                   this
                                                      .WhenAnyValue(x => x.ImageWidgets)
                                                      .WhereHasItems()
                                                      .Take(1)
                                                      .Select(x => new List<Widget>(x)))
                                       .Select(x => x.FindIndex(widget => widget.Id == _widget.Id));

            // Both the start position and positions from the view feed the one property, and the
            // later value wins.
            initialPositionSignal
                .Merge(this.WhenAnyObservable(x => x.SelectedPagePosition))
                .ToPropertyEx(this, x => x.CurrentPagePosition, initialValue: CurrentPagePosition)
                .DisposeWith(disposables);
        }

        private void InitSelectedWidgetProperty(CompositeDisposable disposables)
        {
            // WhereGreaterEqualZero filters out the -1 that FindIndex returns when the opening
            // widget is absent.
            var currentPagePositionSignal = this
                                           .WhenAnyValue(x => x.CurrentPagePosition)
                                           .WhereGreaterEqualZero();

            currentPagePositionSignal
                .CombineLatest(this.WhenAnyValue(x => x.ImageWidgets).WhereHasItems(),
                               (position, widgets) => new { Position = position, Widgets = widgets })
                .Where(x => x.Widgets.Count > x.Position)
                .Select(x => x.Widgets[x.Position])
                .ToPropertyEx(this, x => x.SelectedWidget)
                .DisposeWith(disposables);
        }

        private void InitCaptionProperty(CompositeDisposable disposables)
        {
            // The property path re-emits when SelectedWidget is replaced and also when its
            // Description changes notification-wise, so the caption follows the current page.
            this.WhenAnyValue(x => x.SelectedWidget.Description)
                .ToPropertyEx(this, x => x.Caption)
                .DisposeWith(disposables);
        }
    }
}

/*
 * Drives a swipeable gallery of an edition's image widgets. On activation it loads the widgets,
 * then takes the current page from either the widget it was opened with or positions pushed by the
 * view, and from that page the selected widget and its caption. Each property is an observable
 * chain over the one before: ImageWidgets feeds CurrentPagePosition, both feed SelectedWidget, and
 * SelectedWidget feeds Caption. When started, it also turns timer signals into reader-open
 * analytics events that end and begin a timed event whenever the selection changes.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Scheduler;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ImageGalleryViewModel : ViewModelBase, IImageGalleryViewModel
{
    #region Fields

    private readonly long _editionId;
    private readonly Widget _widget;
    private readonly IAnalyticsService _analyticsService;
    private readonly IDownloadService _downloadService;
    private readonly INavigationService _navigationService;
    private readonly IWidgetsRepository _widgetsRepository;
    private readonly IAnalyticsEventTimer _analyticsEventTimer;
    private readonly IMessageBus _messageBus;
    private readonly IScheduler _mainScheduler;

    #endregion

    #region Constructors

    public ImageGalleryViewModel(
        long editionId,
        Widget? widget = null,
        IAnalyticsService? analyticsService = null,
        IDownloadService? downloadService = null,
        INavigationService? navigationService = null,
        IWidgetsRepository? widgetsRepository = null,
        IAnalyticsEventTimer? analyticsEventTimer = null,
        IMessageBus? messageBus = null,
        IScheduler? mainScheduler = null,
        IScheduler? bindingScheduler = null)
        : base(bindingScheduler: bindingScheduler)
    {

        // Stays true until the repository first emits a widget list.
        ShowProgressIndicator = true;

        _editionId = editionId;
        _widget = widget;
        // Each service not passed in is resolved from the Splat locator.
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
        _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
        _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
        _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

        Initialize();
    }

    #endregion

    #region Commands

    #endregion

    #region Methods

    protected override void OnStart(CompositeDisposable disposables)
    {
        // Signals are dropped when no starting widget was given, because the end event needs its
        // type. Throttle keeps only the last signal of a 100 ms burst. Switch disposes the
        // previous signal's event stream, so a BeginTimed subscription to selection changes stops
        // once a later signal arrives.
        _analyticsEventTimer.EventSignals.Where(_ => _widget is not null)
                .Publish()
                .RefCount()
                .Throttle(TimeSpan.FromMilliseconds(100), _bindingScheduler)
                .Select(GetAnalyticsEvents)
                .Switch()
                .SubscribeSafe(_analyticsService.TrackEvent);
    }

    /// <summary>
    /// For BeginTimed, each newly selected widget yields an end event followed by a begin event,
    /// and Skip(1) drops the very first end. For example, selecting A and then B gives Begin(A),
    /// End(B.Type), Begin(B). Any other signal yields a single end event for the starting widget's
    /// type.
    /// </summary>
    private IObservable<AnalyticsEvent> GetAnalyticsEvents(AnalyticsEventType type) =>
        type is AnalyticsEventType.BeginTimed
            ? this.WhenAnyValue(x => x.SelectedWidget)
                .WhereNotNull()
                .SelectMany(x =>
                    new[]
                    {
                        AnalyticsEvents.EndTimedReaderOpenWidget(x.Type),
                        AnalyticsEvents.BeginTimedReaderOpenWidget(x)
                    })
                .Skip(1)
            : Observable.Return(AnalyticsEvents.EndTimedReaderOpenWidget(_widget.Type));

    protected override void OnStartWithActivation(CompositeDisposable disposables)
    {
        // Ordered by dependency: the page position waits on the widget list, the selected widget
        // on both, and the caption on the selected widget.
        InitImageWidgetsProperty(disposables);
        InitCurrentPagePositionProperty(disposables);
        InitSelectedWidgetProperty(disposables);
        InitCaptionProperty(disposables);

        _analyticsEventTimer.Begin().DisposeWith(disposables);
    }

    private void InitImageWidgetsProperty(CompositeDisposable disposables)
    {
        // Each repository emission hides the progress indicator, even when the list is unchanged.
        // Lists equal to the current one are then dropped, and the current value seeds the
        // property, so a reactivation keeps the previous list.
        _widgetsRepository.GetWidgets(_editionId, "image", "remote_image")
            .Do(_ => _mainScheduler.Schedule(() => ShowProgressIndicator = false))
            .Where(x => ImageWidgets is null || !x.SequenceEqual(ImageWidgets))
            .ToPropertyEx(this, x => x.ImageWidgets, ImageWidgets)
            .DisposeWith(disposables);
    }

    private void InitCurrentPagePositionProperty(CompositeDisposable disposables)
    {
        // The first source fires once, and only while a starting widget exists and the position is
        // still 0. It waits for the first non-empty list and takes the index of the matching Id:
        // Ids [10, 20, 30] with starting Id 20 give 1, and a missing Id gives -1. The second
        // source forwards positions from the stream assigned to SelectedPagePosition.
        Observable
            .Merge(
                Observable.Return(_widget)
                    .Where(x => x is not null && CurrentPagePosition == 0)
                    .SelectMany(x => this.WhenAnyValue(x => x.ImageWidgets)
                        .WhereHasItems()
                        .Take(1)
                        .Select(x => new List<Widget>(x)))
                    .Select(x => x.FindIndex(widget => widget.Id == _widget.Id)),
                this.WhenAnyObservable(x => x.SelectedPagePosition))
            .ToPropertyEx(this, x => x.CurrentPagePosition, CurrentPagePosition)
            .DisposeWith(disposables);
    }

    private void InitSelectedWidgetProperty(CompositeDisposable disposables)
    {
        // Drops negative positions, such as the -1 from a failed lookup, and positions past the
        // list end, such as position 3 with three widgets.
        this.WhenAnyValue(x => x.CurrentPagePosition)
            .WhereGreaterEqualZero()
            .CombineLatest(
                this.WhenAnyValue(x => x.ImageWidgets)
                    .WhereHasItems(),
                (a, widgets) => new { Position = a, Widgets = widgets })
            .Where(x => x.Widgets.Count > x.Position)
            .Select(x => x.Widgets[x.Position])
            .ToPropertyEx(this, x => x.SelectedWidget)
            .DisposeWith(disposables);
    }

    private void InitCaptionProperty(CompositeDisposable disposables)
    {
        this.WhenAnyValue(x => x.SelectedWidget.Description)
            .ToPropertyEx(this, x => x.Caption)
            .DisposeWith(disposables);
    }

    #endregion

    #region Properties and indexers

    [Reactive]
    public bool ShowProgressIndicator { get; private set; }

    /// <summary>
    /// Only settable from outside: the view supplies a stream of page positions, which is read
    /// through WhenAnyObservable.
    /// </summary>
    [Reactive]
    public IObservable<int> SelectedPagePosition { private get; set; }

    [ObservableAsProperty]
    public int CurrentPagePosition { get; }

    [ObservableAsProperty]
    public string? Caption { get; }

    [ObservableAsProperty]
    public IList<Widget>? ImageWidgets { get; }

    [ObservableAsProperty]
    private Widget? SelectedWidget { get; }

    #endregion
}

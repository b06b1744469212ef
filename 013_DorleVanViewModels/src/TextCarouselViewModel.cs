/*
 * Shows an edition's text widgets as a carousel, with reading aloud and timed analytics. Services
 * come from the constructor arguments or, when an argument is null, from Splat's Locator. On
 * activation, the repository's text widgets feed TextWidgets. TextWidgets drives TextViewModels
 * and InitialPosition, and together with the view's position stream it selects CurrentWidget.
 * CurrentWidget supplies the text for SpeakAsync, the analytics events and the page index saved
 * after disposal. While SpeakCommand runs, the screen is kept on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.TextToSpeech;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Analytics;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.ViewModels
{
    public partial class TextCarouselViewModel : ViewModelBase, ITextCarouselViewModel
    {
        private readonly Widget _widget;
        private readonly string _editionLanguage;
        private readonly TextViewModelFactory _textViewModelFactory;
        private readonly IAnalyticsService _analyticsService;
        private readonly ITextToSpeechService _textToSpeechService;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IAnalyticsEventTimer _analyticsEventTimer;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _eventLoopScheduler;

        /// <summary>
        /// Each service argument is optional; a null one is resolved through Locator.Current. The
        /// base class receives the eventLoopScheduler argument as passed, even when it is null.
        /// </summary>
        public TextCarouselViewModel(Widget widget, string editionLanguage,
            TextViewModelFactory textViewModelFactory,
            IAnalyticsService analyticsService = null,
            ITextToSpeechService textToSpeechService = null,
            IEditionsRepository editionsRepository = null,
            IWidgetsRepository widgetsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler mainScheduler = null,
            IScheduler eventLoopScheduler = null
        ) : base(eventLoopScheduler)
        {
            // Starts true and is cleared only when the first list of text view models is built.
            ShowsProgressIndicator = true;
            _widget = widget;
            _editionLanguage = editionLanguage;
            _textViewModelFactory = textViewModelFactory;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _textToSpeechService = textToSpeechService ?? Locator.Current.GetService<ITextToSpeechService>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>()!.MainScheduler;
            _eventLoopScheduler = eventLoopScheduler ?? Locator.Current.GetService<ISchedulerService>()!.EventLoopScheduler;
            InitCommands();
            Initialize();
        }

        /// <summary>
        /// Speaks the current widget's content, prepared by PrepareForTTS, in the edition language.
        /// Nothing is spoken when there is no current widget, no content or the prepared text is
        /// empty. The token is handed to the speech service so a cancel can stop playback.
        /// </summary>
        private async Task SpeakAsync(CancellationToken cancelToken)
        {
            string? preparedText = CurrentWidget?.Content?.PrepareForTTS();
            if (!String.IsNullOrEmpty(preparedText)) await _textToSpeechService.SpeakAsync(preparedText, _editionLanguage!, cancelToken);
        }

        /// <summary>
        /// Each helper ties its subscriptions to disposables, so all of them end when the view
        /// model is deactivated.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitTextWidgetsProperty(disposables);
            InitTextViewModelsProperty(disposables);
            InitInitialPositionProperty(disposables);
            InitCurrentWidgetProperty(disposables);
            HandleKeepingScreenOn(disposables);
            HandleTrackingOfTimedAnalyticsEvents(disposables);
        }

        private void InitTextWidgetsProperty(CompositeDisposable disposables)
        {
            // An emission equal, item by item, to the current TextWidgets is dropped so the view
            // models are not rebuilt. Sorting is by PagePosition, then Id: positions 2,1,1 with
            // Ids 5,9,3 give the order (1,3), (1,9), (2,5).
            IObservable<IEnumerable<Widget>> textWidgetsObservable = _widgetsRepository
                .GetWidgets("text", _widget.EditionId)
                .Where(x => TextWidgets == null || !x.SequenceEqual(TextWidgets))
                .Select(x => x.OrderBy(y => y.PagePosition).ThenBy(y => y.Id));

            // Seeds the property with the existing TextWidgets, which is null on the first
            // activation.
            textWidgetsObservable.ToPropertyEx(this, x => x.TextWidgets, TextWidgets, false,
                    null)
                .DisposeWith(disposables);
        }

        private void InitTextViewModelsProperty(CompositeDisposable disposables)
        {
            // Every new widget list creates a new view model for each widget through the factory.
            // The first list to arrive hides the progress indicator.
            IObservable<List<ITextViewModel?>> textViewModelsObservable = this.WhenAnyValue(x => x.TextWidgets).WhereNotNull()
                .Select(x => x.Select(y =>
                {
                    return _textViewModelFactory(y);
                }).ToList())
                .Do(_ =>
                {
                    ShowsProgressIndicator = false;
                });

            textViewModelsObservable.ToPropertyEx(this, x => x.TextViewModels, null, false,
                    null)
                .DisposeWith(disposables);
        }

        private void InitInitialPositionProperty(CompositeDisposable disposables)
        {
            // IndexOf gives -1 when the opening widget is not in the list, and Math.Max turns that
            // into page 0. With the widget at index 2 of four, the start is 2.
            IObservable<int> initialPositionObservable = this.WhenAnyValue(x => x.TextWidgets)
                .WhereNotNull()
                .Select(x => Math.Max(0, x.IndexOf(_widget)));

            initialPositionObservable.ToPropertyEx(this, x => x.InitialPosition)
                .DisposeWith(disposables);
        }

        private void InitCurrentWidgetProperty(CompositeDisposable disposables)
        {
            // Negative paging positions are filtered out; position 0 is a valid page.
            IObservable<int> currentPositionObservable = this.WhenAnyObservable(x => x.CurrentPosition).Where(x => x >= 0)
                .Merge(this.WhenAnyValue(x => x.InitialPosition));

            // Nothing is emitted until there is both a position and a non-empty widget list. After
            // that, each new position or list picks the widget at that index. With five widgets,
            // positions 0 then 3 give the widgets at index 0 and index 3.
            IObservable<Widget?> currentWidgetObservable = currentPositionObservable
                .CombineLatest(this.WhenAnyValue(x => x.TextWidgets).WhereHasItems(), (x, y) => y.ElementAt(x));

            currentWidgetObservable.ToPropertyEx(this, x => x.CurrentWidget)
                .DisposeWith(disposables);
        }

        private void HandleKeepingScreenOn(CompositeDisposable disposables)
        {
            // Skip(1) drops the value IsExecuting reports on subscription, so KeepScreenOn is only
            // written when speech starts or stops. Finally puts it back to false when the
            // subscription ends.
            this.WhenAnyObservable(x => x.SpeakCommand.IsExecuting)
                .Skip(1)
                .ObserveOn(_mainScheduler)
                .Finally(() => DeviceDisplay.KeepScreenOn = false)
                .SubscribeSafe(x => DeviceDisplay.KeepScreenOn = x)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Each new current widget emits an End for the previous widget, then a Begin for itself.
        /// Skip(1) drops the very first End, because no widget was open before it. Widgets A then B
        /// give Begin(A), End, Begin(B).
        /// </summary>
        private IObservable<AnalyticsEvent> GetTimedReaderOpenWidgetAnalyticsEvents()
        {
            return this.WhenAnyValue(x => x.CurrentWidget).WhereNotNull()
                .SelectMany(x => new List<AnalyticsEvent>
                {
                    AnalyticsEvents.EndTimedReaderOpenWidget("text"),
                    AnalyticsEvents.BeginTimedReaderOpenWidget(x)
                }).Skip(1)
                .Merge(GetEndTimedReaderOpenWidgetAnalyticsEvents());
        }

        private IObservable<AnalyticsEvent> GetEndTimedReaderOpenWidgetAnalyticsEvents()
        {
            // Publish().RefCount() shares one subscription to the timer signals. Throttle keeps
            // only a signal that stays unchanged for 500 ms, so only a settled Leave produces an
            // End event.
            return _analyticsEventTimer.EventSignals.Publish().RefCount()
                .Throttle(TimeSpan.FromMilliseconds(500), _eventLoopScheduler)
                .Where(x => x == AnalyticsEventType.Leave)
                .Select(_ => AnalyticsEvents.EndTimedReaderOpenWidget("text"));
        }

        private IObservable<AnalyticsEvent> GetTextToSpeechTimedAnalyticsEvents()
        {
            // Pairs the executing state with the current widget. True gives a Begin event for that
            // widget and false gives an End event; DistinctUntilChanged drops a repeat of an equal
            // event.
            return this.WhenAnyObservable(x => x.SpeakCommand.IsExecuting)
                .Skip(1)
                .CombineLatest(this.WhenAnyValue(x => x.CurrentWidget), Tuple.Create)
                .Select(x => x.Item1 ? AnalyticsEvents.BeginTimedTextToSpeechPlay(x.Item2) : AnalyticsEvents.EndTimedTextToSpeechPlay())
                .DistinctUntilChanged();
        }

        /// <summary>
        /// After base disposal, the page save and view model disposal are scheduled 500 ms later on
        /// the event-loop scheduler, so they run after this method returns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _eventLoopScheduler.Schedule(TimeSpan.FromMilliseconds(500), () =>
            {
                ApplyCurrentEditionPageIndex();
                DisposeTextViewModels();
            });
        }

        private void ApplyCurrentEditionPageIndex()
        {
            // The edition's current page becomes the page of the widget last shown; nothing is
            // saved if no widget was ever current.
            if (CurrentWidget != null) _editionsRepository.SetCurrentPageIndexOfEdition(CurrentWidget.EditionId, CurrentWidget.PageId);
        }

        private void DisposeTextViewModels()
        {
            // Disposes each text view model in the list and does nothing when the list was never
            // built.
            TextViewModels?.ForEach((_, x) => x!.Dispose());
        }

        [Reactive] public bool ShowsProgressIndicator { get; private set; }
        /// <summary>
        /// The view assigns a stream of page positions here. WhenAnyObservable follows whichever
        /// stream was assigned most recently.
        /// </summary>
        [Reactive] public IObservable<int> CurrentPosition { private get; set; }

        [ObservableAsProperty]
        public int InitialPosition { get; } = default!;

        [ObservableAsProperty]
        public IList<ITextViewModel?>? TextViewModels { get; } = default!;

        [ObservableAsProperty]
        private Widget? CurrentWidget { get; } = default!;

        [ObservableAsProperty]
        private IEnumerable<Widget>? TextWidgets { get; } = default!;

        public ReactiveCommandBase<Unit, int> IncreaseFontSizeCommand { get; private set; }
        public ReactiveCommandBase<Unit, int> DecreaseFontSizeCommand { get; private set; }
        public ReactiveCommandBase<Unit, Unit> SpeakCommand { get; private set; }
        public ReactiveCommandBase<Unit, Unit> CancelSpeakCommand { get; private set; }
    }
}

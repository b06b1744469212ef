/*
 * Hosts a carousel of web text pages and adds the controls around it: text zoom, sharing, dark
 * mode, reading aloud, keeping the screen on, and timed analytics. Services come from the
 * constructor or, when null, from the Splat locator. OnStart wires command error snackbars and the
 * share and dark-mode properties. OnStartWithActivation wires speech tracking, timed analytics and
 * screen keep-on. The carousel's current page is the shared state that share, speech and analytics
 * calls read at the moment they run.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.TextToSpeech;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Xamarin.Essentials;

namespace DorleVan.ViewModels
{
    public sealed partial class WebTextCarouselContainerViewModel : ViewModelBase, IWebTextCarouselContainerViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly ITextToSpeechService _textToSpeechService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IAnalyticsEventTimer _analyticsEventTimer;
        /// <summary>
        /// Used only to set the screen keep-on flag; a null argument falls back to the scheduler
        /// service's MainScheduler.
        /// </summary>
        private readonly IScheduler _mainScheduler;

        public IWebTextCarouselViewModel CarouselViewModel { get; }

        /// <summary>
        /// Read from the profile settings on every access, so it raises no change notification of
        /// its own.
        /// </summary>
        public bool IsTTSEnabled => _appSettingsRepository.ProfileSettings.IsTTSEnabled;

        [ObservableAsProperty]
        public bool IsShareEnabled { get; }

        [ObservableAsProperty]
        public bool IsDarkModeEnabled { get; }

        public IObservable<bool> IsSpeaking => _textToSpeechService.IsSpeaking;
        
        public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; private set; }

        public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> ShareCurrentTextCommand { get; private set; }
        
        public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; private set; }

        /// <summary>
        /// Each optional service passed as null is resolved from Locator.Current; the carousel has
        /// no fallback and is stored as given.
        /// </summary>
        public WebTextCarouselContainerViewModel(IWebTextCarouselViewModel carouselViewModel,
            IAnalyticsService analyticsService = null,
            ITextToSpeechService textToSpeechService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler mainScheduler = null,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            CarouselViewModel = carouselViewModel;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _textToSpeechService = textToSpeechService ?? Locator.Current.GetService<ITextToSpeechService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            // InitCommands must run before OnStart, because InitCommandErrorHandling reads each
            // command's ThrownExceptions and would hit null properties otherwise.
            InitCommands();
            Initialize();
        }

        #region Commands

        /// <summary>
        /// Runs the share command of the page on screen, or yields null instead of an observable
        /// when there is no current page or that page has no share command.
        /// </summary>
        private IObservable<Unit> ShareCurrentText()
        {
            var currentViewModel = CarouselViewModel.CurrentViewModel;
            return currentViewModel?.ShareCommand?.Execute();
        }

        #endregion

        #region Init

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Exceptions from all four commands go through one subscription, are logged and shown
            // as a default error snackbar; it ends with the start disposables.
            Observable.Merge(
                    IncreaseTextZoomCommand.ThrownExceptions,
                    DecreaseTextZoomCommand.ThrownExceptions,
                    ShareCurrentTextCommand.ThrownExceptions,
                    SetDarkModeEnabledCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(
                    Translations.error_default,
                    e))
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitIsShareEnabledProperty(disposables);
            InitIsDarkModeEnabledProperty(disposables);
        }

        private void InitIsShareEnabledProperty(CompositeDisposable disposables)
        {
            if (CarouselViewModel.IsSharingAllowed)
            {
                // When the carousel disallows sharing, nothing is attached and IsShareEnabled
                // stays false. Otherwise the dynamic link settings must exist, and that null test
                // is combined with the branding IsSharingEnabled flag through CombineLatestAsAnd.
                _appSettingsRepository
                    .WhenAnyValue(x => x.ProfileSettings.DynamicLinkSettings)
                    .Select(x => x != null)
                    .CombineLatestAsAnd(_appSettingsRepository
                        .WhenAnyValue(x => x.BrandingSettings.IsSharingEnabled))
                    .ToPropertyEx(this, x => x.IsShareEnabled)
                    .DisposeWith(disposables);
            }
        }

        private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
        {
            // Observed on the main thread scheduler so the property change reaches the view on the
            // UI thread.
            _userSettingsRepository.IsDarkModeEnabled()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsDarkModeEnabled)
                .DisposeWith(disposables);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitTextToSpeech(disposables);
            HandleTrackingOfTimedAnalyticsEvents(disposables);
            HandleKeepingScreenOn(disposables);
        }

        /// <summary>
        /// A completion signal tracks the finished event of whatever page is current when it
        /// arrives. Speech service errors appear as a dialog, while command errors use a snackbar.
        /// </summary>
        private void InitTextToSpeech(CompositeDisposable disposables)
        {
            // TrackTextToSpeechPlayStatus
            _textToSpeechService.SpeechCompletedSignals
                .Do(_ => _analyticsService.TrackEvent(CarouselViewModel.CurrentViewModel.GetTTSFinishedAnalyticsEvent()))
                .SubscribeSafe()
                .DisposeWith(disposables);

            // Handle Exceptions
            _textToSpeechService.ThrownExceptions
                .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(
                    Translations.error_default,
                    e))
                .DisposeWith(disposables);
        }

        #endregion

        #region Timed Analytics Events

        /// <summary>
        /// Open-view timing merges two sources: page changes by swiping and lifecycle begin and end
        /// signals. In the swiping stream each page is first paired with itself because Scan emits
        /// its first item unchanged.
        /// </summary>
        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEvents() =>
            Observable.Merge(
                GetTimedOpenViewAnalyticsEventsDueSwiping(),
                GetTimedOpenViewAnalyticsEventsDueLifecycle());

        /// <summary>
        /// Each settled page yields the end event for the page before it, then the begin event for
        /// it, so the stream is End(A), Begin(A), End(A), Begin(B)... Skip(1) drops the very first End(A),
        /// which has no matching begin. The one second throttle means only a page the reader stays
        /// on for a second is timed, so fast swiping through pages records nothing for the pages
        /// passed over.
        /// </summary>
        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueSwiping() =>
            this
                .WhenAnyValue(x => x.CarouselViewModel.CurrentViewModel)
                .WhereNotNull()
                .Throttle(TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
                .Select(x => (Previous: x, Current: x))
                .Scan((acc, next) => (acc.Current, next.Current))
                .SelectMany(x => new[] {x.Previous.GetEndTimedOpenViewAnalyticsEvent(), x.Current.GetBeginTimedOpenViewAnalyticsEvent()})
                .Skip(1);

        /// <summary>
        /// Publish and RefCount share one subscription to the timer signals. The 500 ms throttle
        /// keeps only the last signal of a burst: Begin followed by End 300 ms later yields just
        /// the End, 500 ms after it. BeginTimedOpenView maps to the current page's begin event and
        /// any other signal to its end event. Signals with no current page are dropped, and on
        /// Android the first resulting event is skipped.
        /// </summary>
        private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueLifecycle() =>
            _analyticsEventTimer.EventSignals
                .Publish()
                .RefCount()
                .Throttle(TimeSpan.FromMilliseconds(500), BindingScheduler)
                .Where(_ => CarouselViewModel.CurrentViewModel != null)
                .Select(x => x == AnalyticsEventType.BeginTimedOpenView
                    ? CarouselViewModel.CurrentViewModel.GetBeginTimedOpenViewAnalyticsEvent()
                    : CarouselViewModel.CurrentViewModel.GetEndTimedOpenViewAnalyticsEvent())
                .Skip(DeviceInfo.Platform == DevicePlatform.Android ? 1 : 0);

        /// <summary>
        /// True maps to the current page's begin speech event and false to its end event. Values
        /// are ignored while there is no current page. DistinctUntilChanged drops an event equal to
        /// the one emitted just before it.
        /// </summary>
        private IObservable<AnalyticsEvent> GetTextToSpeechTimedAnalyticsEvents() =>
            _textToSpeechService.IsSpeaking
                .Where(_ => CarouselViewModel?.CurrentViewModel != null)
                .Select(x => x
                    ? CarouselViewModel.CurrentViewModel.GetBeginTimedTextToSpeechPlayAnalyticsEvent()
                    : CarouselViewModel.CurrentViewModel.GetEndTimedTextToSpeechPlayAnalyticsEvent())
                .DistinctUntilChanged();

        /// <summary>
        /// Closes both timings, open view and speech, for the page on screen. It does nothing when
        /// the carousel or its current page is null.
        /// </summary>
        private void TrackFinalEndTimedAnalyticsEvents()
        {
            if (CarouselViewModel?.CurrentViewModel != null)
            {
                _analyticsService.TrackEvent(
                    CarouselViewModel.CurrentViewModel.GetEndTimedOpenViewAnalyticsEvent());
                _analyticsService.TrackEvent(
                    CarouselViewModel.CurrentViewModel.GetEndTimedTextToSpeechPlayAnalyticsEvent());
            }
        }

        #endregion

        #region Keep Screen On

        /// <summary>
        /// Skip(1) ignores the first IsSpeaking value, so only later changes toggle the flag.
        /// Finally sets it to false when the subscription is disposed or the stream ends, so
        /// deactivating does not leave the screen held on.
        /// </summary>
        private void HandleKeepingScreenOn(CompositeDisposable disposables)
        {
            _textToSpeechService
                .IsSpeaking
                .Skip(1)
                .Finally(() => KeepScreenOn(false))
                .SubscribeSafe(KeepScreenOn)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The flag is set through the main scheduler because Xamarin.Essentials display APIs run
        /// on the main thread.
        /// </summary>
        private void KeepScreenOn(bool keepOn) =>
            _mainScheduler.Schedule(() => DeviceDisplay.KeepScreenOn = keepOn);

        #endregion

        #region Public Methods

        /// <summary>
        /// Speaks in the current page's language. Null or empty text starts nothing.
        /// </summary>
        public async Task SpeakCurrentTextAsync()
        {
            var text = await CarouselViewModel.CurrentViewModel.GetTTSTextAsyncFunc();
            if (!string.IsNullOrEmpty(text))
            {
                _textToSpeechService.Speak(text, CarouselViewModel.CurrentViewModel.Language);
            }
        }

        public void CancelSpeaking()
        {
            _textToSpeechService.Cancel();
        }

        /// <summary>
        /// Passing the container's disposables means the carousel's activation subscriptions end
        /// together with the container's.
        /// </summary>
        protected override void OnActivated(CompositeDisposable disposables) =>
            CarouselViewModel.OnActivated(disposables);

        #endregion

        #region Cleanup

        /// <summary>
        /// The container owns the carousel and disposes it after its own base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            CarouselViewModel.Dispose();
        }

        #endregion
    }
}

/*
 * Wraps a web-text carousel with zoom, share and dark-mode commands backed by the user settings
 * repository, text-to-speech control, and timed analytics. On start it routes command errors to a
 * snackbar and derives IsShareEnabled and IsDarkModeEnabled. On start with activation it hooks
 * speech completion and speech errors, merges timed open-view and speech events into the analytics
 * service, and keeps the screen on while speaking. Every subscription is added to the
 * CompositeDisposable passed in, so disposing that ends them. Activation is forwarded to the
 * carousel, and Dispose also disposes the carousel.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Genesis.Logging;
using Microsoft.Maui.Devices;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.TextToSpeech;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class WebTextCarouselContainerViewModel : ViewModelBase, IWebTextCarouselContainerViewModel
{
    private readonly IAnalyticsService _analyticsService;

    private readonly ITextToSpeechService _textToSpeechService;

    private readonly IUserInteractionService _userInteractionService;

    private readonly IAppSettingsRepository _appSettingsRepository;

    private readonly IUserSettingsRepository _userSettingsRepository;

    private readonly IAnalyticsEventTimer _analyticsEventTimer;

    private readonly IScheduler _mainScheduler;

    [ObservableAsProperty]
    public bool IsShareEnabled { get; }

    [ObservableAsProperty]
    public bool IsDarkModeEnabled { get; }

    public IWebTextCarouselViewModel CarouselViewModel { get; }

    /// <summary>
    /// Read from the current profile settings on each access; it is not observed, so a later change
    /// raises no notification.
    /// </summary>
    public bool IsTTSEnabled => _appSettingsRepository.ProfileSettings.IsTTSEnabled;

    public IObservable<bool> IsSpeaking => _textToSpeechService.IsSpeaking;

    public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; private set; }

    public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> ShareCurrentTextCommand { get; private set; }

    public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; private set; }

    public WebTextCarouselContainerViewModel(
        IWebTextCarouselViewModel carouselViewModel,
        IAnalyticsService analyticsService = null,
        ITextToSpeechService textToSpeechService = null,
        IUserInteractionService userInteractionService = null,
        IAppSettingsRepository appSettingsRepository = null,
        IUserSettingsRepository userSettingsRepository = null,
        IAnalyticsEventTimer analyticsEventTimer = null,
        IScheduler mainScheduler = null,
        IScheduler bindingScheduler = null)
        : base(bindingScheduler)
    {
        CarouselViewModel = carouselViewModel;
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
        _textToSpeechService = textToSpeechService ?? Locator.Current.GetService<ITextToSpeechService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
        _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
        // Commands are built first because the error-handling hook reads ThrownExceptions on all
        // four of them.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        DecreaseTextZoomCommand = ReactiveCommand.CreateFromObservable(_userSettingsRepository.DecreaseWebTextZoom);
        IncreaseTextZoomCommand = ReactiveCommand.CreateFromObservable(_userSettingsRepository.IncreaseWebTextZoom);
        ShareCurrentTextCommand =
            ReactiveCommand.CreateFromObservable(ShareCurrentText);
        SetDarkModeEnabledCommand =
            ReactiveCommand.CreateFromObservable<bool, Unit>(_userSettingsRepository.SetIsDarkModeEnabled);
    }

    private IObservable<Unit> ShareCurrentText()
    {
        // Sharing is delegated to the ShareCommand of whichever carousel item is current when the
        // command runs.
        return CarouselViewModel.CurrentViewModel?.ShareCommand?.Execute();
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitCommandErrorHandling(disposables);
        InitProperties(disposables);
    }

    private void InitCommandErrorHandling(CompositeDisposable disposables)
    {
        // Subscribing to ThrownExceptions stops ReactiveUI from routing these command errors to
        // its default exception handler. Instead, each error is logged and shown as the same
        // default error snackbar.
        Observable.Merge(
            IncreaseTextZoomCommand.ThrownExceptions,
            DecreaseTextZoomCommand.ThrownExceptions,
            ShareCurrentTextCommand.ThrownExceptions,
            SetDarkModeEnabledCommand.ThrownExceptions)
            .LogThrownException()
            .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
            .DisposeWith(disposables);
    }

    private void InitProperties(CompositeDisposable disposables)
    {
        InitIsShareEnabledProperty(disposables);
        InitIsDarkModeEnabledProperty(disposables);
    }

    private void InitIsShareEnabledProperty(CompositeDisposable disposables)
    {
        // When the carousel disallows sharing the property is never bound, so it keeps its default
        // of false.
        if (CarouselViewModel.IsSharingAllowed)
        {
            // Sharing turns on from a non-null DynamicLinkSettings value combined through
            // CombineLatestAsAnd with the branding IsSharingEnabled flag. Both sources are
            // re-evaluated when either changes.
            _appSettingsRepository.WhenAnyValue(x => x.ProfileSettings.DynamicLinkSettings)
                .Select(x => x != null)
                .CombineLatestAsAnd(
                    _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsSharingEnabled))
                .ToPropertyEx(this, x => x.IsShareEnabled)
                .DisposeWith(disposables);
        }
    }

    private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
    {
        // Values are moved onto the binding scheduler before they update the property.
        _userSettingsRepository.IsDarkModeEnabled()
            .ObserveOn(_bindingScheduler)
            .ToPropertyEx(this, x => x.IsDarkModeEnabled)
            .DisposeWith(disposables);
    }

    protected override void OnStartWithActivation(CompositeDisposable disposables)
    {
        InitTextToSpeech(disposables);
        HandleTrackingOfTimedAnalyticsEvents(disposables);
        HandleKeepingScreenOn(disposables);
    }

    private void InitTextToSpeech(CompositeDisposable disposables)
    {
        // Each completed utterance tracks the finished event of the item that is current at that
        // moment, which need not be the item that started speaking.
        _textToSpeechService.SpeechCompletedSignals.Do(_ =>
            _analyticsService.TrackEvent(CarouselViewModel.CurrentViewModel.GetTTSFinishedAnalyticsEvent()))
            .SubscribeSafe().DisposeWith(disposables);
        _textToSpeechService.ThrownExceptions.SubscribeSafe(e =>
            _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e)).DisposeWith(disposables);
    }

    private void HandleTrackingOfTimedAnalyticsEvents(CompositeDisposable disposables)
    {
        // Finally runs when this subscription ends, so any open timed events for the current item
        // are closed with end events on disposal.
        Observable
            .Merge(GetTimedOpenViewAnalyticsEvents(), GetTextToSpeechTimedAnalyticsEvents())
            .Finally(TrackFinalEndTimedAnalyticsEvents)
            .SubscribeSafe(_analyticsService.TrackEvent).DisposeWith(disposables);
        // Begin runs after the merged streams, which include the timer's EventSignals, are
        // subscribed. Its disposable joins the same group.
        _analyticsEventTimer.Begin().DisposeWith(disposables);
    }

    private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEvents()
    {
        return Observable.Merge(GetTimedOpenViewAnalyticsEventsDueSwiping(),
            GetTimedOpenViewAnalyticsEventsDueLifecycle());
    }

    private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueSwiping()
    {
        // Only an item that stays current for one second counts. With A, then B, then C settling,
        // Scan emits (A,A), (A,B), (B,C). Flattening gives endA, beginA, endA, beginB, endB,
        // beginC. Skip(1) drops the first endA, which belongs to no begin.
        return this
            .WhenAnyValue(x => x.CarouselViewModel.CurrentViewModel)
            .WhereNotNull()
            .Throttle(System.TimeSpan.FromSeconds(1), _bindingScheduler)
            .Select(x => (Previous: x, Current: x))
            .Scan((acc, next) => (acc.Current, next.Current))
            .SelectMany(x => new[] { x.Previous.GetEndTimedOpenViewAnalyticsEvent(), x.Current.GetBeginTimedOpenViewAnalyticsEvent() })
            .Skip(1);
    }

    private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueLifecycle()
    {
        // Publish().RefCount() shares one timer subscription. Signals are throttled to 500 ms and
        // mapped to a begin or end open-view event for the current item. On Android the first
        // signal is skipped.
        return _analyticsEventTimer.EventSignals.Publish().RefCount()
            .Throttle(System.TimeSpan.FromMilliseconds(500), _bindingScheduler)
            .Where(_ => CarouselViewModel.CurrentViewModel != null)
            .Select(x => x == AnalyticsEventType.BeginTimed
                ? CarouselViewModel.CurrentViewModel.GetBeginTimedOpenViewAnalyticsEvent()
                : CarouselViewModel.CurrentViewModel.GetEndTimedOpenViewAnalyticsEvent())
            .Skip(DeviceInfo.Platform == DevicePlatform.Android ? 1 : 0);
    }

    private IObservable<AnalyticsEvent> GetTextToSpeechTimedAnalyticsEvents()
    {
        // The speaking flag maps to a begin or end speech event. DistinctUntilChanged drops an
        // event equal to the one before it, by the event type's own equality.
        return _textToSpeechService.IsSpeaking
            .Where(_ => CarouselViewModel?.CurrentViewModel != null)
            .Select(x => x
                    ? CarouselViewModel.CurrentViewModel.GetBeginTimedTextToSpeechPlayAnalyticsEvent()
                    : CarouselViewModel.CurrentViewModel.GetEndTimedTextToSpeechPlayAnalyticsEvent())
            .DistinctUntilChanged();
    }

    private void TrackFinalEndTimedAnalyticsEvents()
    {
        if (CarouselViewModel?.CurrentViewModel != null)
        {
            _analyticsService.TrackEvent(CarouselViewModel.CurrentViewModel.GetEndTimedOpenViewAnalyticsEvent());
            _analyticsService.TrackEvent(CarouselViewModel.CurrentViewModel.GetEndTimedTextToSpeechPlayAnalyticsEvent());
        }
    }

    private void HandleKeepingScreenOn(CompositeDisposable disposables)
    {
        // The first IsSpeaking value is skipped, so only later changes toggle the screen flag.
        // Finally clears the flag when the subscription ends.
        _textToSpeechService.IsSpeaking
            .Skip(1)
            .Finally(() => KeepScreenOn(false))
            .SubscribeSafe(KeepScreenOn)
            .DisposeWith(disposables);
    }

    private void KeepScreenOn(bool keepOn)
    {
        // The device display flag is always set through the main scheduler.
        _mainScheduler.Schedule(() => DeviceDisplay.KeepScreenOn = keepOn);
    }

    public async Task SpeakCurrentTextAsync()
    {
        // The current item supplies the text asynchronously; null or empty text means nothing is
        // spoken.
        var textToSpeak = await CarouselViewModel.CurrentViewModel.GetTTSTextAsyncFunc();

        if (!string.IsNullOrEmpty(textToSpeak))
        {
            _textToSpeechService.Speak(textToSpeak, CarouselViewModel.CurrentViewModel.Language);
        }
    }

    public void CancelSpeaking()
    {
        _textToSpeechService.Cancel();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        CarouselViewModel.OnActivated(disposables);
    }

    protected override void Dispose(bool disposing)
    {
        // The base class is disposed first, then the carousel this view model received.
        base.Dispose(disposing);
        CarouselViewModel.Dispose();
    }
}

/*
 * Presents the content items of one edition as a swipeable carousel and routes taps to the
 * summary, the content feed or the reader. Service arguments left null are resolved through the
 * Splat locator. OnStart wires command error handling, the derived properties and the
 * storage-limit dialog. The repository's item list becomes ViewModels, and ViewModels together
 * with CarouselPosition pick CurrentViewModel. HasAudio, HasSummary, every command body and all
 * analytics events read CurrentViewModel. Analytics tracking is wired in OnStartWithActivation,
 * and Dispose disposes the item view models on a separate scheduler.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels.Factories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using static DorleVan.Shared.Models.Analytics.AnalyticsEvents;

namespace DorleVan.Shared.ViewModels;

public sealed class ContentsCarouselViewModel : ViewModelBase, IContentsCarouselViewModel
{
	private readonly ContentItemViewModelFactory
		_contentItemViewModelFactory;

	private readonly ContentItem _selectedContentItem;
	private readonly string _openedFrom;
	private readonly IAnalyticsService _analyticsService;
	private readonly IFileService _fileService;
	private readonly ILifecycleService _lifecycleService;
	private readonly INavigationService _navigationService;
	private readonly INetworkStateService _networkStateService;
	private readonly IStorageService _storageService;
	private readonly IUserInteractionService _userInteractionService;
	private readonly IAppSettingsRepository _appSettingsRepository;
	private readonly IContentsRepository _contentsRepository;
	private readonly ICoversRepository _coversRepository;
	private readonly IEditionsRepository _editionsRepository;
	private readonly IUserSettingsRepository _userSettingsRepository;
	private readonly IAnalyticsEventTimer _analyticsEventTimer;
	private readonly IScheduler _disposeScheduler;

	/// <summary>
	/// Set to true in the constructor and cleared when the first item list arrives. After that it
	/// follows whether NavigateToReaderCommand is executing.
	/// </summary>
	[Reactive]
	public bool ShowsProgressIndicator { get; private set; }

	/// <summary>
	/// Index into ViewModels. The view sets it on swipe, and the load pipeline resets it to the
	/// selected item's index each time a new list arrives.
	/// </summary>
	[Reactive]
	public int CarouselPosition { get; set; }

	/// <summary>
	/// Computed from the navigation stack on every read and raises no change notification, so the
	/// view only sees a new value when it reads the property again.
	/// </summary>
	public bool ShowsFeedButton
		=> _navigationService.NavigationStack.Contains("content_feed");

	public bool ShowsBackButton
		=> _openedFrom is not "content_feed";

	public bool ShowsReaderButton
		=> _openedFrom is not "reader";

	/// <summary>
	/// Both conditions must hold: sharing enabled in branding and dynamic link settings present in
	/// the profile.
	/// </summary>
	public bool IsSharingEnabled
		=> _appSettingsRepository.BrandingSettings.IsSharingEnabled &&
		   _appSettingsRepository.ProfileSettings.DynamicLinkSettings is
		   not null;

	public ReactiveCommand<Unit, IDisposable>
		NavigateToContentSummaryViewCommand { get; private set; }

	public ReactiveCommand<Unit, Unit>
		NavigateBackToContentFeedViewCommand { get; private set; }

	public ReactiveCommand<Unit, Unit>
		NavigateToReaderCommand { get; private set; }

	public ReactiveCommand<Unit, int>
		IncreaseTextZoomCommand { get; private set; }

	public ReactiveCommand<Unit, int>
		DecreaseTextZoomCommand { get; private set; }

	public ReactiveCommand<bool, Unit>
		SetDarkModeEnabledCommand { get; private set; }

	/// <summary>
	/// The bindingScheduler is passed to the base class and used for the load delay and swipe
	/// throttling. The disposeScheduler falls back to ISchedulerService.DisposeScheduler.
	/// InitCommands runs before Initialize so the command properties are set before anything the
	/// base class starts; error handling and analytics dereference all six commands.
	/// </summary>
	public ContentsCarouselViewModel(
		ContentItemViewModelFactory contentItemViewModelFactory,
		ContentItem selectedContentItem,
		string openedFrom,
		IAnalyticsService analyticsService = null,
		IFileService fileService = null,
		ILifecycleService lifecycleService = null,
		INavigationService navigationService = null,
		INetworkStateService networkStateService = null,
		IStorageService storageService = null,
		IUserInteractionService userInteractionService = null,
		IAppSettingsRepository appSettingsRepository = null,
		IContentsRepository contentsRepository = null,
		ICoversRepository coversRepository = null,
		IEditionsRepository editionsRepository = null,
		IUserSettingsRepository userSettingsRepository = null,
		IAnalyticsEventTimer analyticsEventTimer = null,
		IScheduler disposeScheduler = null,
		IScheduler bindingScheduler = null) : base(bindingScheduler)
	{
		ShowsProgressIndicator = true;

		_contentItemViewModelFactory = contentItemViewModelFactory;
		_openedFrom = openedFrom;
		_selectedContentItem = selectedContentItem;
		_analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
		_fileService = fileService ?? Locator.Current.GetService<IFileService>();
		_lifecycleService = lifecycleService ?? Locator.Current.GetService<ILifecycleService>();
		_navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
		_networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
		_storageService = storageService ?? Locator.Current.GetService<IStorageService>();
		_userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
		_appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
		_contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>();
		_coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
		_editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
		_userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
		_analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
		_disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>().DisposeScheduler;

		InitCommands();
		Initialize();
	}

	private void InitCommands()
	{
		// CurrentViewModel is read when the command executes, so it acts on the item showing at
		// tap time.
		NavigateToContentSummaryViewCommand = ReactiveCommand.Create(() =>
			_navigationService.NavigateToContentSummaryView(CurrentViewModel.ContentItem.Summary));

		NavigateBackToContentFeedViewCommand = ReactiveCommand.CreateFromTask(() =>
			_navigationService.NavigateBackToContentFeedViewAsync());

		NavigateToReaderCommand = ReactiveCommand.CreateFromTask(HandleNavigationToReaderAsync);

		// Each command's int result is whatever the repository's observable emits.
		IncreaseTextZoomCommand = ReactiveCommand.CreateFromObservable<int>(_userSettingsRepository.IncreaseWebTextZoom);
		DecreaseTextZoomCommand = ReactiveCommand.CreateFromObservable<int>(_userSettingsRepository.DecreaseWebTextZoom);

		SetDarkModeEnabledCommand = ReactiveCommand.CreateFromObservable<bool, Unit>(_userSettingsRepository.SetIsDarkModeEnabled);
	}

	/// <summary>
	/// Opens the reader if the edition folder already exists on disk, or if the device is online
	/// and the storage limit check returns Verified. Offline with no folder shows the no-internet
	/// dialog. Online with an unverified limit does nothing. For example, folder missing, online
	/// and Verified navigates; folder missing and offline shows the dialog.
	/// </summary>
	private async Task HandleNavigationToReaderAsync()
	{
		var cover = await _coversRepository
			.GetCover(CurrentViewModel.ContentItem.EditionId)
			.FirstAsync();

		bool isExistingEditionFolder = await _fileService.IsExistingFolderAsync(
			FilePaths.GetPathToEdition(cover.Id));

		bool isConnectedToNetwork = await _networkStateService
			.IsConnectedToNetwork()
			.FirstAsync();

		// Short-circuiting means VerifyLimitAsync runs only when the folder is missing and the
		// device is online. That check may raise the storage interaction handled in
		// InitStorageLimitInteraction.
		if (isExistingEditionFolder ||
			(isConnectedToNetwork &&
			 await _storageService.VerifyLimitAsync() == LimitVerifyResult.Verified))
		{
			await NavigateToReaderAsync(cover);
		}
		else if (!isConnectedToNetwork)
		{
			await ShowNoNetworkSnackbarAsync();
		}
	}

	/// <summary>
	/// The authorization is awaited first. The current item's PageId is then stored as the
	/// edition's current page before navigating, so the reader receives it already set.
	/// </summary>
	private async Task NavigateToReaderAsync(Cover cover)
	{
		var editionAuthorization = await _editionsRepository
			.GetEditionAuthorization(cover.EditionAuthorizeUrl)
			.FirstAsync()
			.ToTask();

		_editionsRepository.SetCurrentPageIndexOfEdition(cover.Id,
			CurrentViewModel.ContentItem.PageId);

		_navigationService.NavigateToReader(cover, editionAuthorization);
	}

	/// <summary>
	/// Shows a dialog with the no-internet title and message and a single OK button.
	/// </summary>
	private Task ShowNoNetworkSnackbarAsync()
		=> _userInteractionService.ShowAsDialogAsync(
			new UserInfoBuilder()
				.WithTitle(Translations.alert_dialog_no_internet_connection_title)
				.WithMessage(Translations.alert_dialog_no_internet_connection_message)
				.WithDefaultButton(Translations.ok)
				.Build());

	/// <summary>
	/// Runs before the activation-bound OnStartWithActivation. Error handling is subscribed before
	/// the properties that may start command work.
	/// </summary>
	protected override void OnStart(CompositeDisposable disposables)
	{
		InitCommandErrorHandling(disposables);
		InitProperties(disposables);
		InitStorageLimitInteraction(disposables);
	}

	private void InitCommandErrorHandling(CompositeDisposable disposables)
	{
		// Merges ThrownExceptions from all six commands into one stream that logs each failure and
		// shows a default error snackbar. Subscribing here keeps ReactiveUI from sending the
		// failures to its default exception handler.
		new[]
			{
				NavigateToContentSummaryViewCommand.ThrownExceptions,
				NavigateBackToContentFeedViewCommand.ThrownExceptions,
				NavigateToReaderCommand.ThrownExceptions,
				IncreaseTextZoomCommand.ThrownExceptions,
				DecreaseTextZoomCommand.ThrownExceptions,
				SetDarkModeEnabledCommand.ThrownExceptions
			}
			.Merge()
			.LogThrownException()
			.SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
			.DisposeWith(disposables);
	}

	/// <summary>
	/// Order matters: CurrentViewModel observes ViewModels, and HasAudio, HasSummary and
	/// IsCarouselSwiped observe CurrentViewModel.
	/// </summary>
	private void InitProperties(CompositeDisposable disposables)
	{
		InitViewModelsProperty(disposables);
		InitShowsProgressIndicatorProperty(disposables);
		InitCurrentViewModelProperty(disposables);
		InitHasAudioProperty(disposables);
		InitHasSummaryProperty(disposables);
		InitIsDarkModeEnabledProperty(disposables);
		InitIsCarouselSwipedProperty(disposables);
	}

	[ObservableAsProperty]
	public IList<IContentItemViewModel> ViewModels { get; }

	/// <summary>
	/// Identical consecutive lists are dropped. Every new list rebuilds all item view models
	/// through the factory and is delayed 500 ms on Android and 0 elsewhere. CarouselPosition is
	/// then set to the index of the item whose token matches the selected one, for example 1 for
	/// tokens [A, B, C] with B selected. A negative index is clamped to 0.
	/// </summary>
	private void InitViewModelsProperty(CompositeDisposable disposables)
	{
		_contentsRepository
			.GetContentItems(_selectedContentItem.EditionToken)
			.DistinctUntilChangedLists()
			.Select(x => x
				.Select(y => _contentItemViewModelFactory(y))
				.ToList())
			.Delay(TimeSpan.FromMilliseconds(DeviceInfo.Platform == DevicePlatform.Android ? 500 : 0), _bindingScheduler)
			.Do(x => CarouselPosition = Math.Max(0, x
				.FirstIndexOf(y => y.ContentItem.Token == _selectedContentItem.Token)))
			.Do(_ => ShowsProgressIndicator = false)
			.ToPropertyEx(this, x => x.ViewModels)
			.DisposeWith(disposables);
	}

	private void InitShowsProgressIndicatorProperty(
		CompositeDisposable disposables)
	{
		// Skip(1) drops IsExecuting's initial false, so the indicator set in the constructor stays
		// on until the list loads.
		this.WhenAnyObservable(x => x.NavigateToReaderCommand.IsExecuting)
			.Skip(1)
			.SubscribeSafe(x => ShowsProgressIndicator = x)
			.DisposeWith(disposables);
	}

	[ObservableAsProperty]
	public IContentItemViewModel CurrentViewModel { get; }

	private void InitCurrentViewModelProperty(CompositeDisposable disposables)
	{
		// Only lists with items pass. A position at or beyond Count falls back to the first item,
		// for example Count 3 and position 5 gives index 0. Repeated positions are ignored.
		this.WhenAnyValue(x => x.ViewModels)
			.WhereHasItems()
			.CombineLatest(
				this.WhenAnyValue(x => x.CarouselPosition)
					.DistinctUntilChanged(),
				(x, y) => x[y < x.Count
					? y
					: 0])
			.ToPropertyEx(this, x => x.CurrentViewModel)
			.DisposeWith(disposables);
	}

	[ObservableAsProperty]
	public bool HasAudio { get; }

	private void InitHasAudioProperty(CompositeDisposable disposables)
	{
		// Re-evaluates whenever CurrentViewModel or its item's AudioUrl changes. A null or empty
		// URL gives false.
		this.WhenAnyValue(x => x.CurrentViewModel.ContentItem.AudioUrl)
			.Select(x => !string.IsNullOrEmpty(x))
			.ToPropertyEx(this, x => x.HasAudio)
			.DisposeWith(disposables);
	}

	[ObservableAsProperty]
	public bool HasSummary { get; }

	private void InitHasSummaryProperty(CompositeDisposable disposables)
	{
		this.WhenAnyValue(x => x.CurrentViewModel.ContentItem.Summary)
			.Select(x => !string.IsNullOrEmpty(x))
			.ToPropertyEx(this, x => x.HasSummary)
			.DisposeWith(disposables);
	}

	[ObservableAsProperty]
	public bool IsDarkModeEnabled { get; }

	private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
	{
		_userSettingsRepository
			.IsDarkModeEnabled()
			.ToPropertyEx(this, x => x.IsDarkModeEnabled)
			.DisposeWith(disposables);
	}

	/// <summary>
	/// Stays false for the first non-null item, which Skip(1) drops. It becomes true on the first
	/// change of item and, through ToTrue, never returns to false.
	/// </summary>
	[ObservableAsProperty]
	private bool IsCarouselSwiped { get; }

	private void InitIsCarouselSwipedProperty(CompositeDisposable disposables)
	{
		this.WhenAnyValue(x => x.CurrentViewModel)
			.WhereNotNull()
			.Skip(1)
			.ToTrue()
			.ToPropertyEx(this, x => x.IsCarouselSwiped)
			.DisposeWith(disposables);
	}

	private void InitStorageLimitInteraction(CompositeDisposable disposables)
	{
		// The handler shows the storage-limit dialog and passes its result as the interaction
		// output. The registration lives only as long as this start's disposables.
		_storageService.Interaction.RegisterHandler(async x =>
				x.SetOutput(await _userInteractionService
					.ShowVerifyStorageLimitDialogAsync()))
			.DisposeWith(disposables);
	}

	protected override void OnStartWithActivation(CompositeDisposable disposables)
	{
		HandleTrackingOfAnalyticsEvents(disposables);
	}

	private void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
	{
		// Finally tracks a closing end event when the subscription ends, including on disposal.
		// The event timer's Begin subscription is disposed with the same set.
		GetTimedOpenViewAnalyticsEvents()
			.Merge(GetButtonTapAnalyticsEvents())
			.Do(x => _analyticsService.TrackEvent(x))
			.Finally(() => _analyticsService.TrackEvent(EndTimedOpenContentItem()))
			.SubscribeSafe()
			.DisposeWith(disposables);

		_analyticsEventTimer
			.Begin()
			.DisposeWith(disposables);
	}

	private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEvents()
		=> Observable.Merge(
			GetTimedOpenViewAnalyticsEventsDueSwiping(),
			GetTimedOpenViewAnalyticsEventsDueLifecycle(),
			GetTimedOpenViewAnalyticsEventsDueReaderNavigation());

	/// <summary>
	/// The one-second throttle means only the item a swipe settles on is counted. Each settled item
	/// yields an end event and then a begin event, and Skip(1) drops the first end. For example,
	/// landing on A and then B gives Begin(A), End, Begin(B).
	/// </summary>
	private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueSwiping()
		=> this.WhenAnyValue(x => x.CurrentViewModel)
			.WhereNotNull()
			.Throttle(TimeSpan.FromSeconds(1), _bindingScheduler)
			.SelectMany(x => new AnalyticsEvent[]
			{
				EndTimedOpenContentItem(),
				BeginTimedOpenContentItem(x.ContentItem, _openedFrom, IsCarouselSwiped)
			}).Skip(1);

	/// <summary>
	/// Signals are ignored while no item is current. BeginTimed becomes a begin event for the
	/// current item and any other signal becomes an end event. The first mapped signal is dropped.
	/// </summary>
	private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueLifecycle()
		=> _analyticsEventTimer.EventSignals
			.Where(_ => CurrentViewModel is not null)
			.Select(x => x is AnalyticsEventType.BeginTimed
				? BeginTimedOpenContentItem(CurrentViewModel.ContentItem, _openedFrom, IsCarouselSwiped)
				: EndTimedOpenContentItem()).Skip(1);

	/// <summary>
	/// Each reader command result ends the timed event. Closing the reader view begins a new one
	/// for the item current at that moment.
	/// </summary>
	private IObservable<AnalyticsEvent> GetTimedOpenViewAnalyticsEventsDueReaderNavigation()
		=> Observable.Merge(
			this.WhenAnyObservable(x => x.NavigateToReaderCommand)
				.Select(_ => EndTimedOpenContentItem()),
			_lifecycleService.ClosedViewSignals
				.Where(x => x is "reader")
				.Select(_ => BeginTimedOpenContentItem(
					CurrentViewModel.ContentItem,
					_openedFrom,
					IsCarouselSwiped)));

	/// <summary>
	/// One tap event is emitted per command result, always for the item current when the command
	/// completes.
	/// </summary>
	private IObservable<AnalyticsEvent> GetButtonTapAnalyticsEvents()
		=> Observable.Merge(
			this.WhenAnyObservable(x => x.NavigateToReaderCommand)
				.Select(_ => ContentItemTapToReader(CurrentViewModel.ContentItem)),
			this.WhenAnyObservable(x => x.NavigateBackToContentFeedViewCommand)
				.Select(_ => ContentItemTapToFeed(CurrentViewModel.ContentItem)),
			this.WhenAnyObservable(x => x.NavigateToContentSummaryViewCommand)
				.Select(_ => ContentItemShowSummary(CurrentViewModel.ContentItem)));

	/// <summary>
	/// Called by the view around audio playback and the actions tap. These events are tracked
	/// directly rather than through the activation pipeline.
	/// </summary>
	public void TrackBeginTimedPlayAudioAnalyticsEvent()
		=> _analyticsService.TrackEvent(BeginTimedContentItemPlayAudio(CurrentViewModel.ContentItem));

	public void TrackEndTimedPlayAudioAnalyticsEvent()
		=> _analyticsService.TrackEvent(EndTimedContentItemPlayAudio());

	public void TrackTapActionsAnalyticsEvent()
		=> _analyticsService.TrackEvent(ContentItemTapActions(CurrentViewModel.ContentItem));

	/// <summary>
	/// ViewModels is null if no list ever loaded, which the null-conditional call covers. Each item
	/// view model is disposed on the dispose scheduler after the base disposal.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		_disposeScheduler.Schedule(() =>
		{
			ViewModels
				?.ForEach((_, x) => x.Dispose());
		});
	}
}

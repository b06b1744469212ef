#region

using System.Reactive.Disposables;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

#endregion

namespace DorleVan.Shared.ViewModels;

/// <summary>
///     Shows a collection of results of an edition content search.
///     On tapping own a search result item, the reader opens on the containing page or the content carousel gets opened.
/// </summary>
public sealed class CoverSearchResultsViewModel : ViewModelBase, ICoverSearchResultsViewModel
{
	private readonly bool _isMainSearch;
	private readonly IAnalyticsService _analyticsService;
	private readonly IContentsRepository _contentsRepository;
	private readonly ICoversRepository _coversRepository;
	private readonly IEditionsRepository _editionsRepository;
	private readonly IMessageBus _messageBus;
	private readonly INavigationService _navigationService;
	private readonly INetworkStateService _networkStateService;
	private readonly IUserInteractionService _userInteractionService;
	private readonly IWidgetsRepository _widgetsRepository;

	/// <summary>
	///     Initializes a new instance of the <see cref="CoverSearchResultsViewModel" /> class.
	///     All parameters gets resolved by the service locator, if null.
	///     Therefore, the parameters are only used for unit testing purposes.
	/// </summary>
	/// <param name="isMainSearch">
	///     Whether the search result is displayed for a search within a cover/kiosk or for following search
	///     results after entering the reader.
	/// </param>
	/// <param name="analyticsService">An instance of <see cref="IAnalyticsService" />.</param>
	/// <param name="navigationService">An instance of <see cref="INavigationService" />.</param>
	/// <param name="networkStateService">An instance of <see cref="INetworkStateService" />.</param>
	/// <param name="userInteractionService">An instance of <see cref="IUserInteractionService" />.</param>
	/// <param name="contentsRepository">An instance of <see cref="IContentsRepository" />.</param>
	/// <param name="coversRepository">An instance of <see cref="ICoversRepository" />.</param>
	/// <param name="editionsRepository">An instance of <see cref="IEditionsRepository" />.</param>
	/// <param name="widgetsRepository">An instance of <see cref="IWidgetsRepository" />.</param>
	/// <param name="messageBus">An instance of <see cref="IMessageBus" />.</param>
	/// <param name="bindingScheduler">An instance of <see cref="IScheduler" />.</param>
	public CoverSearchResultsViewModel(bool isMainSearch,
		IAnalyticsService? analyticsService = null,
		INavigationService? navigationService = null,
		INetworkStateService? networkStateService = null,
		IUserInteractionService? userInteractionService = null,
		IContentsRepository? contentsRepository = null,
		ICoversRepository? coversRepository = null,
		IEditionsRepository? editionsRepository = null,
		IWidgetsRepository? widgetsRepository = null,
		IMessageBus? messageBus = null,
		IScheduler? bindingScheduler = null)
		: base(bindingScheduler)
	{
		_isMainSearch = isMainSearch;
		_analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
		_navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
		_networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
		_userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
		_contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>();
		_coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
		_editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
		_widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
		_messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();

		// The commands must exist before Initialize and OnStart, because the OnStart subscriptions
		// dereference AuthorizeEditionCommand.
		InitCommands();
		Initialize();
	}

	private ReactiveCommand<long, (Cover, EditionAuthorizeResponse?)> AuthorizeEditionCommand { get; set; } = null!;

	/// <summary>
	///     Observes tapping search result items.
	/// </summary>
	[Reactive]
	public IObservable<SearchResult> ClickedSearchResults { private get; set; } = null!;

	/// <summary>
	///     Returns whether the progress indicator is shown.
	/// </summary>
	[ObservableAsProperty]
	public bool ShowProgressIndicator { get; } = false!;

	//
	// Initialize
	//

	private void InitCommands()
	{
		AuthorizeEditionCommand = ReactiveCommand.CreateFromObservable<long, (Cover, EditionAuthorizeResponse?)>(AuthorizeEdition);
	}

	private IObservable<(Cover, EditionAuthorizeResponse?)> AuthorizeEdition(long editionId)
	{
		// Only the first cover emission is used. The authorization lookup is chained per cover, so
		// each invocation yields exactly one pair unless the authorization source emits more than
		// once.
		return _coversRepository.GetCover(editionId)
			.FirstAsync()
			.SelectMany(cover => _editionsRepository.GetEditionAuthorization(cover.EditionAuthorizeUrl).Select(x => (cover, x))
				.Catch<(Cover, EditionAuthorizeResponse?), NoNetworkException>(_ => Observable.Return<(Cover, EditionAuthorizeResponse?)>((cover, null))));
	}

	//
	// Start
	//

	protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		InitCommandErrorHandling(disposables);
		InitShowsProgressIndicatorProperty(disposables);
		InitNavigationToPage(disposables);
		InitNavigationToTextCarousel(disposables);
		InitNavigationToContentsCarousel(disposables);
		InitNavigationToReaderIfNeeded(disposables);
		HandleAuthorizationCommandInvocationIfNeeded(disposables);
		HandleFetchingContentItemsIfNeeded(disposables);
	}

	private void InitCommandErrorHandling(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		// Only authorization errors show a snackbar here. Text-widget and text-mode loading errors
		// inside the fire-and-forget task are ignored.
		AuthorizeEditionCommand.ThrownExceptions
			.LogThrownException()
			.SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
			.DisposeWith(disposables);
	}

	private void InitShowsProgressIndicatorProperty(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		// Follows whichever command instance is current. The indicator is true only while an
		// authorization runs.
		this.WhenAnyObservable(x => x.AuthorizeEditionCommand.IsExecuting)
			.ToPropertyEx(this, x => x.ShowProgressIndicator)
			.DisposeWith(disposables);
	}

	private void InitNavigationToPage(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		this.WhenAnyObservable(x => x.ClickedSearchResults)
			.SubscribeSafe(x => _editionsRepository.SetCurrentPageIndexOfEdition(x.Id, x.PageIndex, !_isMainSearch).DisposeWith(disposables))
			.DisposeWith(disposables);
	}

	private void InitNavigationToTextCarousel(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		this.WhenAnyObservable(x => x.ClickedSearchResults)
			.Where(x => x.IsTextWidgetResult)
			.Subscribe(x => NavigateToTextCarouselIfAllowedAsync(x).Ignore())
			.DisposeWith(disposables);
	}

	private async Task NavigateToTextCarouselIfAllowedAsync(SearchResult searchResult)
	{
		// In the main search, text results also trigger authorization and reader navigation, so
		// the text carousel has to open after that. In the reader, the sliding container is closed
		// first instead.
		if (_isMainSearch) await WaitForEditionAuthorizationAsync();
		else _messageBus.SendMessage(new CloseSlidingViewContainerSignal());

		if (await IsTextModeEnabledAsync(searchResult.Id))
			_bindingScheduler.ScheduleAsync(TimeSpan.FromMilliseconds(500), (_, __) => NavigateToTextCarouselAsync(searchResult));
	}

	private async Task WaitForEditionAuthorizationAsync()
	{
		// A failed authorization ends the wait with its error, so a later tap's result does not
		// open the text carousel of this one.
		await this.WhenAnyObservable(x => x.AuthorizeEditionCommand)
			.WhereNotNull()
			.Merge(AuthorizeEditionCommand.ThrownExceptions
				.SelectMany(e => Observable.Throw<(Cover, EditionAuthorizeResponse?)>(e)))
			.FirstAsync()
			.ToTask();
	}

	private Task<bool> IsTextModeEnabledAsync(long editionId)
	{
		return _editionsRepository.IsEditionTextModeEnabled(editionId)
			.FirstAsync()
			.ToTask();
	}

	private async Task NavigateToTextCarouselAsync(SearchResult searchResult)
	{
		// load texts
		var widget = await _widgetsRepository.GetWidget(searchResult.TextWidgetId).FirstAsync();

		// Widgets of any other type are ignored, so a tap can end with no navigation. A copy is
		// passed so that the carousel does not share the repository's instance.
		if (widget.Type == "text")
			_navigationService.NavigateToTextCarousel(widget.CreateCopy(), searchResult.Language);
	}

	private void InitNavigationToContentsCarousel(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		this.WhenAnyObservable(x => x.ClickedSearchResults)
			.Where(x => x.IsContentResult)
			.Subscribe(x => _navigationService.NavigateToContentsCarouselView(new ContentItem(0, 0, 0, 0, 0, x.ContentToken, x.EditionToken), true))
			.DisposeWith(disposables);
	}

	private void InitNavigationToReaderIfNeeded(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		if (_isMainSearch) InitNavigationToReader(disposables);
	}

	private void InitNavigationToReader(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		this.WhenAnyObservable(x => x.AuthorizeEditionCommand)
			.SubscribeSafe(HandleNavigationToReader)
			.DisposeWith(disposables);
	}

	private void HandleNavigationToReader((Cover, EditionAuthorizeResponse?) t)
	{
		var editionAuthorization = t.Item2;
		// A null authorization, which is the offline case, is not a preview, so it goes to the
		// reader.
		if (editionAuthorization?.IsPreview == true)
			_navigationService.NavigateToCoverDetailView(t.Item1, t.Item2);
		else
			_navigationService.NavigateToReader(t.Item1, t.Item2);
	}

	private void HandleAuthorizationCommandInvocationIfNeeded(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		if (_isMainSearch) HandleAuthorizationCommandInvocation(disposables);
	}

	private void HandleAuthorizationCommandInvocation(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		// Every hit except content results is authorized here, and only in the main search, because this is
		// the single caller of the command. Reader navigation therefore follows a page or text-widget tap.
		this.WhenAnyObservable(x => x.ClickedSearchResults)
			.Where(x => !x.IsContentResult)
			.Select(x => x.Id)
			.InvokeCommand(AuthorizeEditionCommand)
			.DisposeWith(disposables);
	}

	private void HandleFetchingContentItemsIfNeeded(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		this.WhenAnyObservable(x => x.ClickedSearchResults)
			.Where(x => x.IsContentResult)
			.SelectMany(FetchContentItems)
			.Subscribe()
			.DisposeWith(disposables);
	}

	private IObservable<Unit> FetchContentItems(SearchResult x)
	{
		// Deferring starts a new fetch for each tap. The error is shown and then swallowed, so one
		// failed fetch does not end the tap subscription for later taps.
		return Observable.Defer(() => _contentsRepository.FetchContentItems(x.ContentsUrl)).DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e)).CatchAndLogException();
	}

	//
	// StartWithActivation
	//

	protected override void OnStartWithActivation(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		// Analytics are subscribed only while the view is active, unlike the navigation
		// subscriptions that start in OnStart.
		HandleTrackingOfAnalyticsEvents(disposables);
	}

	private void HandleTrackingOfAnalyticsEvents(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		this.WhenAnyObservable(x => x.ClickedSearchResults)
			.Select(x => _isMainSearch ? AnalyticsEvents.KioskSearchResultTap(x) : AnalyticsEvents.ReaderSearchResultTap(x))
			.SubscribeSafe(_analyticsService.TrackEvent)
			.DisposeWith(disposables);
	}
}

/*
 * Serves one or more pages of an edition: it downloads their files, exposes their paths, turns
 * widget signals from the hotzones view model into navigation, mail, deep link or dynamic link
 * actions, and emits analytics events. Each service not passed in is resolved from the Splat
 * locator. The constructor creates the commands before Initialize, and the start hooks later
 * subscribe to the commands' ThrownExceptions and IsExecuting. Edition id, token and zoom size all
 * come from the first page, so the page array must not be empty. Analytics are rebuilt for each
 * event-timer signal, and Switch drops the streams built for the previous signal.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace DorleVan.Shared.ViewModels
{
    public sealed class PageViewModel : ViewModelBase, IPageViewModel
	{
		/// <summary>
		/// Pages shown together by this view model; index 0 supplies EditionId, EditionToken and
		/// the width and height used for zoom analytics, so an empty array fails on those reads.
		/// </summary>
		readonly Page[] _pages;

		readonly IAnalyticsService _analyticsService;
		readonly IDownloadService _downloadService;
		readonly IDynamicLinkService _dynamicLinkService;
        readonly IEmailService _emailService;
        readonly IFileService _fileService;
		readonly INavigationService _navigationService;
		readonly INetworkStateService _networkStateService;
		readonly IStorageService _storageService;
		readonly IUserInteractionService _userInteractionService;

		readonly IContentsRepository _contentsRepository;
		readonly ICoversRepository _coversRepository;
		readonly IEditionsRepository _editionsRepository;
		readonly IUserSettingsRepository _userSettingsRepository;

		readonly IAnalyticsEventTimer _analyticsEventTimer;


		/// <summary>
		/// Only pages and hotzoneViewModel are used exactly as given; every other argument left
		/// null falls back to Locator.Current, and bindingScheduler goes to the base class.
		/// </summary>
		public PageViewModel(
			Page[] pages,
			IHotzonesViewModel hotzoneViewModel,
			IAnalyticsService analyticsService = null,
			IDownloadService downloadService = null,
			IDynamicLinkService dynamicLinkService = null,
			IEmailService emailService = null,
			IFileService fileService = null,
			INavigationService navigationService = null,
			INetworkStateService networkStateService = null,
			IStorageService storageService = null,
			IUserInteractionService userInteractionService = null,
			IContentsRepository contentsRepository = null,
			ICoversRepository coversRepository = null,
			IEditionsRepository editionsRepository = null,
			IUserSettingsRepository userSettingsRepository = null,
			IAnalyticsEventTimer analyticsEventTimer = null,
			IScheduler bindingScheduler = null) : base(bindingScheduler)
		{
			_pages = pages;

			_analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
			_downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
			_dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>();
			_emailService = emailService ?? Locator.Current.GetService<IEmailService>();
			_fileService = fileService ?? Locator.Current.GetService<IFileService>();
			_navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
			_networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
			_storageService = storageService ?? Locator.Current.GetService<IStorageService>();
			_userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
			_coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
			_contentsRepository = contentsRepository ?? Locator.Current.GetService<IContentsRepository>();
			_editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
			_userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
			_analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();

			HotzonesViewModel = hotzoneViewModel;

			// The command fields must be assigned before anything reads them, so InitCommands runs
			// first.
			InitCommands();
			Initialize();
		}

		void InitCommands()
		{
			// Command fields are assigned here rather than in field initializers because their
			// lambdas need instance members.
			_downloadPagesCommand = ReactiveCommand.CreateFromObservable<bool, IDownloadableFile>(DownloadPagesDeferred);
			_handleWidgetSignalCommand = ReactiveCommand.CreateFromTask<ReaderWidgetSignal>(HandleWidgetSignalAsync);
		}

		/// <summary>
		/// Defer postpones StartPagesDownload until subscription, so each command execution starts
		/// its own download; SubscribeOn runs that subscription on the binding scheduler.
		/// </summary>
		IObservable<IDownloadableFile> DownloadPagesDeferred(bool byUser) => Observable.Defer(() => _downloadService.StartPagesDownload(_pages, byUser)).SubscribeOn(_bindingScheduler);

		/// <summary>
		/// Picks an action by the signal's runtime type; types not listed fall through without
		/// action. The trailing 300 ms delay keeps the command executing a little longer, and
		/// InvokeCommand skips values while the command cannot execute, so signals arriving during
		/// an action or the following 300 ms are dropped.
		/// </summary>
		async Task HandleWidgetSignalAsync(ReaderWidgetSignal widgetSignal)
		{
			switch (widgetSignal)
			{
				case DeeplinkWidgetSignal signal: await TryOpenDeeplinkAsync(signal); break;
				case EmailWidgetSignal mailtoSignal: await _emailService.ComposeViaMailtoUrlAsync(mailtoSignal.MailtoUrl); break;
				case HtmlWidgetSignal htmlWidgetSignal: _navigationService.NavigateToHtmlWidgetView(htmlWidgetSignal.Widget); break;
				case ImageWidgetSignal imageSignal: _navigationService.NavigateToImageGallery(imageSignal.Widget.EditionId, imageSignal.Widget); break;
				case PageLinkWidgetSignal pageLinkSignal: _editionsRepository.SetCurrentPageIndexOfEdition(pageLinkSignal.Widget.EditionId, pageLinkSignal.PageIndex, true); break;
				case TextWidgetSignal textWidgetSignal: OpenTextViewIfAllowed(textWidgetSignal); break;
				case ContentWidgetSignal contentSignal: OpenContentsCarouselView(contentSignal); break;
				case UrlWidgetSignal urlSignal: HandleUrlWidgetSignal(urlSignal); break;
				// Of the remote video signals, only widgets of type "remote_video_extern" open the
				// internal browser; any other type does nothing here.
				case RemoteVideoWidgetSignal remoteVideoSignal: if (remoteVideoSignal.Widget.Type == "remote_video_extern") _navigationService.NavigateToInternalBrowser(remoteVideoSignal.Url); break;
			}

			await Task.Delay(TimeSpan.FromMilliseconds(300));
		}

		Task TryOpenDeeplinkAsync(DeeplinkWidgetSignal signal)
		{
            try
            {
				return OpenDeeplinkIfAllowedAsync(signal);
            }
            catch (Exception e)
            {
				return HandleWidgetSignalsErrorAsync(e);
            }
		}

		/// <summary>
		/// The deep link is followed only when the storage limit check returns Verified; any other
		/// result ends silently.
		/// </summary>
		async Task OpenDeeplinkIfAllowedAsync(DeeplinkWidgetSignal signal)
		{
            if (await _storageService.VerifyLimitAsync() == LimitVerifyResult.Verified)
            {
				OpenDeeplinkAsync(signal);
            }
		}

		/// <summary>
		/// Sets the target edition's page index to signal.PageIndex before navigating, so the
		/// opened view starts at that page; preview authorizations lead to the cover detail view,
		/// all others to the reader.
		/// </summary>
		void OpenDeeplinkAsync(DeeplinkWidgetSignal signal)
		{
			_editionsRepository.SetCurrentPageIndexOfEdition(signal.Cover.Id, signal.PageIndex, false);

            if (signal.Authorization.IsPreview)
            {
				_navigationService.NavigateToCoverDetailView(signal.Cover, signal.Authorization);
			}
            else
            {
				_navigationService.NavigateToReader(signal.Cover, signal.Authorization);
            }
		}

		void OpenTextViewIfAllowed(TextWidgetSignal textWidgetSignal)
		{
			// IsTextModeEnabled is false until the editions repository emits a value, so early
			// text signals are ignored.
			if (IsTextModeEnabled)
				_navigationService.NavigateToTextCarousel(textWidgetSignal.Widget, textWidgetSignal.EditionLanguage);
		}

		/// <summary>
		/// The content fetch is not awaited; navigation happens at once with a ContentItem built
		/// from the widget's content token and this edition's token.
		/// </summary>
		void OpenContentsCarouselView(ContentWidgetSignal signal)
		{
			FetchContentItemsAsync().Ignore();

			_navigationService.NavigateToContentsCarouselView(new ContentItem(token: signal.Widget.Content, editionToken: EditionToken));
		}

		/// <summary>
		/// Takes the cover for this edition, fetches its content items and completes on the first
		/// result. An error shows the corrupt-widget snackbar and is then passed to
		/// CatchAndLogException, so it does not reach the caller.
		/// </summary>
		Task FetchContentItemsAsync()
		{
			return _coversRepository.GetCover(EditionId)
									.SelectMany(_contentsRepository.FetchContentItems)
									.FirstAsync()
									.DoOnError(e => HandleWidgetSignalsErrorAsync(e))
									.CatchAndLogException()
									.ToTask();
		}

		/// <summary>
		/// URLs the dynamic link service recognizes as page links are resolved in the background
		/// without awaiting; every other URL opens in the internal browser.
		/// </summary>
		void HandleUrlWidgetSignal(UrlWidgetSignal signal)
		{
			if (_dynamicLinkService.IsDynamicPageLink(signal.Url))
			{
				TryHandleDynamicLinkAsync(signal.Url).Ignore();
			}
			else
			{
				_navigationService.NavigateToInternalBrowser(signal.Url);
			}
		}

		/// <summary>
		/// Failures while resolving or handling the link show the default error snackbar here, so
		/// they never reach the command's ThrownExceptions.
		/// </summary>
		async Task TryHandleDynamicLinkAsync(string url)
		{
			try
			{
				_dynamicLinkService.OnDynamicLinkReceived(await _dynamicLinkService.GetDynamicLinkAsync(url));
			}
			catch (Exception e)
			{
				await _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
			}
		}


		/// <summary>
		/// Error handling and the dark-text property are wired before widget signals start invoking
		/// the command.
		/// </summary>
		protected override void OnStart(CompositeDisposable disposables)
		{
			InitCommandErrorHandling(disposables);
			InitUseDarkTextProperty(disposables);
			SubscribeToWidgetSignals(disposables);
			HandleTrackingOfAnalyticsEvents(disposables);
		}

		/// <summary>
		/// Exceptions from both commands are logged and shown as a default error snackbar for as
		/// long as the disposables live.
		/// </summary>
		void InitCommandErrorHandling(CompositeDisposable disposables)
		{
			Observable.Merge(
						  _downloadPagesCommand.ThrownExceptions,
						  _handleWidgetSignalCommand.ThrownExceptions)
					  .LogThrownException()
					  .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
					  .DisposeWith(disposables);
		}

		/// <summary>
		/// FirstAsync takes only the initial white-background setting, so UseDarkText does not
		/// follow later changes.
		/// </summary>
		void InitUseDarkTextProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository.IsReaderBackgroundWhite()
								   .FirstAsync()
								   .ToPropertyEx(this, x => x.UseDarkText)
								   .DisposeWith(disposables);
		}

		/// <summary>
		/// WhenAnyObservable resubscribes when HotzonesViewModel.WidgetSignals changes. Signals
		/// carrying an Error show the corrupt-widget snackbar and are filtered out. A stream error
		/// also shows it and is passed to CatchAndLogException instead of reaching InvokeCommand.
		/// </summary>
		void SubscribeToWidgetSignals(CompositeDisposable disposables)
		{
			this.WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
				.DoWhere(x => x.Error is not null, x => HandleWidgetSignalsErrorAsync(x.Error))
				.Where(x => x.Error is null)
				.DoOnError(e => HandleWidgetSignalsErrorAsync(e))
				.CatchAndLogException()
				.InvokeCommand(_handleWidgetSignalCommand)
				.DisposeWith(disposables);
		}

		Task HandleWidgetSignalsErrorAsync(Exception e) => _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_widget_is_corrupt, e);

		/// <summary>
		/// Each timer event type selects a newly merged stream; Switch unsubscribes the previous
		/// one, so only streams built for the latest timer signal feed TrackEvent.
		/// </summary>
		void HandleTrackingOfAnalyticsEvents(CompositeDisposable disposables)
		{
			_analyticsEventTimer.EventSignals.Select(GetAnalyticsEvents)
												.Switch()
												.SubscribeSafe(_analyticsService.TrackEvent)
												.DisposeWith(disposables);
		}

		/// <summary>
		/// Merges one-shot widget events, timed audio and video events, and end and zoom events
		/// that depend on the timer type.
		/// </summary>
		IObservable<AnalyticsEvent> GetAnalyticsEvents(AnalyticsEventType type)
		{
			return GetNormalReaderOpenWidgetAnalyticsEvents()
				  .Merge(GetTimedReaderOpenMediaAnalyticsEvents())
				  .Merge(GetEndTimedReaderOpenMediaAnalyticsEvents(type))
				  .Merge(GetTimedReaderZoomedPageRegionAnalyticsEvents(type));
		}

		IObservable<AnalyticsEvent> GetNormalReaderOpenWidgetAnalyticsEvents()
		{
			return this.WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
					   .Select(x => x.Widget)
					   .Where(x => x is not null && ShouldTrackWidgetAsNormal(x.Type))
					   .Select(AnalyticsEvents.NormalReaderOpenWidget);
		}

		/// <summary>
		/// Listed types are tracked as one-shot opens; audio and video are absent because
		/// GetTimedReaderOpenMediaAnalyticsEvents times them instead.
		/// </summary>
		static bool ShouldTrackWidgetAsNormal(string widgetType)
		{
			switch (widgetType)
			{
				case "deeplink":
				case "email":
				case "maps":
				case "page":
				case "url":
				case "url_extern":
				case "url_intern":
				case "youtube":
				case "content":
				case "remote_image":
				case "remote_video_intern":
				case "remote_video_extern": return true;
				default: return false;
			}
		}

		/// <summary>
		/// Scan carries the last media widget and the events emitted for it. Trace: tap audio A
		/// gives Begin(A); tap A again gives End(audio); a third tap sees a lone EndTimed and gives
		/// Begin(A). Tapping video B while A is open gives End(audio) and then Begin(B).
		/// </summary>
		IObservable<AnalyticsEvent> GetTimedReaderOpenMediaAnalyticsEvents()
		{
			return this.WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
					   .Select(x => x.Widget)
					   .Where(x => x?.Type is "audio" or "video")
					   .Scan(default((Widget Widget, AnalyticsEvent[] Events)),
							 AccumulateTimedReaderOpenMediaAnalyticsEvents)
					   .SelectMany(x => x.Events);
		}

		static (Widget, AnalyticsEvent[]) AccumulateTimedReaderOpenMediaAnalyticsEvents((Widget Widget, AnalyticsEvent[] Events) cur, Widget nextWidget)
		{
			// The default seed has a null widget, so the first media tap always begins timing; a
			// single EndTimed event means nothing is open.
			if (cur.Widget is null || cur.Events is [{ Type: AnalyticsEventType.EndTimed }])
			{
				return (nextWidget, AnalyticsEvents.BeginTimedReaderOpenWidget(nextWidget).ToSingleArray());
			}
			// The same widget tapped again while timed closes its timer.
			if (cur.Widget.Equals(nextWidget))
			{
				return (nextWidget, AnalyticsEvents.EndTimedReaderOpenWidget(cur.Widget.Type).ToSingleArray());
			}
			// A different widget closes the current timer and opens one for the new widget.
			return (nextWidget, [
				AnalyticsEvents.EndTimedReaderOpenWidget(cur.Widget.Type),
				AnalyticsEvents.BeginTimedReaderOpenWidget(nextWidget)
			]);
		}

		/// <summary>
		/// Any timer type other than BeginTimed emits end events for all four timed media types,
		/// closing whatever may be open; BeginTimed adds nothing.
		/// </summary>
		static IObservable<AnalyticsEvent> GetEndTimedReaderOpenMediaAnalyticsEvents(AnalyticsEventType type)
		{
			if (type != AnalyticsEventType.BeginTimed) return new[] {
				AnalyticsEvents.EndTimedReaderOpenWidget("audio"),
				AnalyticsEvents.EndTimedReaderOpenWidget("video"),
				AnalyticsEvents.EndTimedReaderOpenWidget("remote_video_intern"),
				AnalyticsEvents.EndTimedReaderOpenWidget("remote_video_extern")
			}.ToObservable();

			return Observable.Empty<AnalyticsEvent>();
		}

		/// <summary>
		/// Non-begin types emit one zoom end event. On begin, the method follows
		/// ZoomedPageRegionChanges, which resubscribes if the property is replaced. Skip(1) drops
		/// the first flattened event: a first region at scale 2 yields End, Begin and only Begin
		/// passes; a first region at scale 1 yields only End, so nothing passes.
		/// </summary>
		IObservable<AnalyticsEvent> GetTimedReaderZoomedPageRegionAnalyticsEvents(AnalyticsEventType type)
		{
			if (type != AnalyticsEventType.BeginTimed) return Observable.Return(AnalyticsEvents.EndTimedReaderZoomedPageRegion());

			return this.WhenAnyObservable(x => x.ZoomedPageRegionChanges)
					   .ObserveOn(_bindingScheduler)
					   .SelectMany(GetReaderZoomedPageRegionAnalyticsEvents)
					   .Skip(1);
		}

		/// <summary>
		/// A scale above 1 closes the previous zoom timer and starts one with points computed from
		/// the first page's width and height; 1 or below only ends it. Consecutive zooms therefore
		/// produce End and Begin pairs.
		/// </summary>
		IEnumerable<AnalyticsEvent> GetReaderZoomedPageRegionAnalyticsEvents(ZoomedPageRegion region)
		{
			if (region.ZoomScale > 1)
			{
				yield return AnalyticsEvents.EndTimedReaderZoomedPageRegion();
				yield return AnalyticsEvents.BeginTimedReaderZoomedPageRegion(_pages[0], region.GetPoints(_pages[0].Width, _pages[0].Height));
			}
			else
			{
				yield return AnalyticsEvents.EndTimedReaderZoomedPageRegion();
			}
		}

		protected override void OnStartWithActivation(CompositeDisposable disposables)
		{
			InitShowDownloadButtonProperty(disposables);
			InitShowNoNetworkLabelProperty(disposables);
			InitShowProgressIndicatorProperty(disposables);
			InitStorageLimitInteraction(disposables);
			InitIsTextModeEnabledProperty(disposables);

			// The timer's Begin subscription is disposed together with the activation disposables.
			_analyticsEventTimer.Begin().DisposeWith(disposables);
		}

		/// <summary>
		/// CombineLatest emits only after all five sources have emitted once. The button shows only
		/// on cellular without Wi-Fi, with Wi-Fi-only downloads set, no download running and pages
		/// missing. For example, cellular true, Wi-Fi false, Wi-Fi-only true, not executing, not on
		/// disk gives true; connecting to Wi-Fi turns it false.
		/// </summary>
		void InitShowDownloadButtonProperty(CompositeDisposable disposables)
		{
			_networkStateService.IsConnectedToCellular()
								.CombineLatest(_networkStateService.IsConnectedToWifi(),
											   _userSettingsRepository.ShouldDownloadOnlyViaWifi(),
											   _downloadPagesCommand.IsExecuting,
											   ArePagesOnDisk(),
											   ShouldShowDownloadButton)
								.DistinctUntilChanged()
								.ToPropertyEx(this, x => x.ShowDownloadButton)
								.DisposeWith(disposables);
		}

		/// <summary>
		/// File existence is rechecked each time the command reports it is not executing, including
		/// after a download ends; each caller gets its own check.
		/// </summary>
		IObservable<bool> ArePagesOnDisk() => _downloadPagesCommand.IsExecuting.WhereIsFalse().SelectMany(_ => ArePagesOnDiskAsync());

		static bool ShouldShowDownloadButton(bool isConnectedToCell, bool isConnectedToWifi, bool downloadOnlyViaWifi, bool isDownloading, bool arePagesOnDisk)
		{
			return isConnectedToCell && !isConnectedToWifi && downloadOnlyViaWifi && !isDownloading && !arePagesOnDisk;
		}

		/// <summary>
		/// The label shows only when offline and the pages are not all on disk.
		/// </summary>
		void InitShowNoNetworkLabelProperty(CompositeDisposable disposables)
		{
			_networkStateService.IsConnectedToNetwork()
								.CombineLatest(ArePagesOnDisk(),
											   ShouldShowNoNetworkLabel)
								.DistinctUntilChanged()
								.ToPropertyEx(this, x => x.ShowNoNetworkLabel)
								.DisposeWith(disposables);
		}

		static bool ShouldShowNoNetworkLabel(bool isConnected, bool arePagesOnDisk)
		{
			return !isConnected && !arePagesOnDisk;
		}

		void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
		{
			_downloadPagesCommand.IsExecuting
								 .ToPropertyEx(this, x => x.ShowProgressIndicator)
								 .DisposeWith(disposables);
		}

		/// <summary>
		/// Answers the storage service's interactions with the result of the storage limit dialog,
		/// for as long as the disposables live.
		/// </summary>
		void InitStorageLimitInteraction(CompositeDisposable disposables)
		{
			_storageService.Interaction
						   .RegisterHandler(async x =>
						   {
							   x.SetOutput(await _userInteractionService.ShowVerifyStorageLimitDialogAsync());
						   })
						   .DisposeWith(disposables);
		}

		/// <summary>
		/// Feeds the private flag that OpenTextViewIfAllowed checks.
		/// </summary>
		void InitIsTextModeEnabledProperty(CompositeDisposable disposables)
		{
			_editionsRepository.IsEditionTextModeEnabled(EditionId)
							   .ToPropertyEx(this, x => x.IsTextModeEnabled)
							   .DisposeWith(disposables);
		}

		/// <summary>
		/// Passes every page's file path in one call, so the result covers all pages together.
		/// </summary>
		Task<bool> ArePagesOnDiskAsync() => _fileService.AreExistingFilesAsync(_pages.Select(x => x.FilePath));

		/// <summary>
		/// Going through the command routes errors to the shared error handling, and its
		/// IsExecuting drives the progress indicator and the download button.
		/// </summary>
		public IObservable<IDownloadableFile> DownloadPages(bool byUser = false) => _downloadPagesCommand.Execute(byUser);

		public bool ContainsPage(long pageId) => _pages.Any(x => x.Id == pageId);

		public Task ShowPageLoadFailedDialogAsync()
		{
			return _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder().WithTitle(Translations.alert_dialog_page_rendering_failed_title)
																				  .WithMessage(Translations.alert_dialog_page_rendering_failed_message)
																				  .WithDefaultButton(Translations.ok)
																				  .Build());
		}


		/// <summary>
		/// Both path lists are rebuilt on every read.
		/// </summary>
		public IList<string> PagePaths => _pages.Select(page => page.PagePath).ToList();
		public IList<string> PageThumbnailPaths => _pages.Select(page => page.PageThumbnailPath).ToList();

		public IObservable<MediaWidgetSignal> ToggleMediaWidgetSignals => this.WhenAnyObservable(x => x.HotzonesViewModel.WidgetSignals)
																			   .Where(x => x is MediaWidgetSignal)
																			   .Cast<MediaWidgetSignal>();

		/// <summary>
		/// Combines results of this view model's download command with files downloaded elsewhere
		/// for the edition, keeping page or thumbnail files whose Id matches one of these pages.
		/// </summary>
		public IObservable<IDownloadableFile> DownloadedPages => _downloadPagesCommand.Merge(_downloadService.GetDownloadedFiles(EditionId)
																											 .Where(x => x.FileType is var type && (type == typeof(Page) || type == typeof(PageThumbnail)))
																											 .Where(x => ContainsPage(x.Id)));
		
		/// <summary>
		/// Set by the view; the change notification lets WhenAnyObservable in the zoom analytics
		/// move to the new stream.
		/// </summary>
		[Reactive]
		public IObservable<ZoomedPageRegion> ZoomedPageRegionChanges { private get; set; }

		public bool IsSinglePage => _pages.Length == 1;

		public IHotzonesViewModel HotzonesViewModel { get; }

		[ObservableAsProperty]
		public bool ShowProgressIndicator { get; }

		[ObservableAsProperty]
		public bool ShowDownloadButton { get; }

		[ObservableAsProperty]
		public bool ShowNoNetworkLabel { get; }

		[ObservableAsProperty]
		public bool UseDarkText { get; }

		[ObservableAsProperty]
		bool IsTextModeEnabled { get; }


		/// <summary>
		/// Both edition values come from the first page, so all pages are assumed to share one
		/// edition.
		/// </summary>
		long EditionId => _pages[0].EditionId;
		string EditionToken => _pages[0].EditionToken;


		/// <summary>
		/// Not readonly because InitCommands assigns these fields outside the constructor.
		/// </summary>
		ReactiveCommandBase<bool, IDownloadableFile> _downloadPagesCommand;
		ReactiveCommand<ReaderWidgetSignal, Unit> _handleWidgetSignalCommand;
    }
}

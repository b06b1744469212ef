/*
 * Runs a detail screen for one cover. It decides which action buttons are visible from the
 * edition's authorization, the loading state and branding settings, and it carries out navigation
 * to the reader, content feed, purchase, voucher and sign-in views. The constructor stores the
 * cover, takes each service from its arguments or from Splat's Locator, and builds the commands.
 * OnStart then wires the reactive properties, command error reporting, a storage-limit dialog
 * handler and the authorization trigger, all tied to the passed CompositeDisposable. Authorization
 * comes from the constructor argument or from AuthorizeEditionCommand; IsPreview is derived from
 * it, and the button flags are derived from IsPreview and the loading flag.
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
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Billing;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Storage;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class CoverDetailViewModel : ViewModelBase, ICoverDetailViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly IFileService _fileService;
        private readonly ILifecycleService _lifecycleService;
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IStorageService _storageService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IUsersRepository _usersRepository;
        /// <summary>
        /// Authorization handed in at construction. It seeds the Authorization property, and when
        /// it is non-null the immediate authorization request in HandleEditionAuthorization is
        /// replaced by Observable.Never.
        /// </summary>
        private readonly EditionAuthorizeResponse _passedAuthorization;

        public CoverDetailViewModel(
            Cover cover,
            EditionAuthorizeResponse authorization = null,
            IAnalyticsService analyticsService = null,
            IFileService fileService = null,
            ILifecycleService lifecycleService = null,
            INavigationService navigationService = null,
            INetworkStateService networkStateService = null,
            IStorageService storageService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IEditionsRepository editionsRepository = null,
            IUsersRepository usersRepository = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            Cover = cover;

            _passedAuthorization = authorization;
            // A null argument is replaced by the service registered in Splat's Locator, so a
            // passed instance always takes precedence over the registered one.
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _lifecycleService = lifecycleService ?? Locator.Current.GetService<ILifecycleService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
            _storageService = storageService ?? Locator.Current.GetService<IStorageService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();

            // Commands are built first because OnStart's wiring reads every command property and
            // their ThrownExceptions and IsExecuting streams.
            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            // CreateFromObservable calls the factory on each execution, so every run issues a
            // fresh request using Cover.EditionAuthorizeUrl.
            AuthorizeEditionCommand = ReactiveCommand.CreateFromObservable(() => AuthorizeEdition());
            NavigateToReaderCommand = ReactiveCommand.CreateFromTask(HandleNavigationToReaderAsync);
            NavigateToContentFeedViewCommand = ReactiveCommand.CreateFromTask(HandleNavigationToContentFeedAsync);
            NavigateToPurchaseViewCommand = ReactiveCommand.Create(NavigateToPurchaseView);
            NavigateToVoucherViewCommand = ReactiveCommand.Create(NavigateToVoucherView);
            NavigateToSignInViewCommand = ReactiveCommand.Create(NavigateToSignInView);
        }

        private IObservable<EditionAuthorizeResponse> AuthorizeEdition()
            => _editionsRepository.GetEditionAuthorization(Cover.EditionAuthorizeUrl);

        private async Task HandleNavigationToReaderAsync()
        {
            // An edition folder that already exists lets the reader open without network;
            // otherwise the network is required and the storage limit must report HasSpace.
            bool isStorageLocationAvailable = await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(Cover.Id));
            bool hasNetwork = await _networkStateService.IsConnectedToNetwork().FirstAsync();

            // VerifyLimitAsync runs only when the folder is missing and the network is up, because
            // of short-circuiting. Example: no folder and offline gives the alert; no folder,
            // online and any result other than HasSpace does nothing here.
            if (isStorageLocationAvailable
                || (hasNetwork && await _storageService.VerifyLimitAsync() == LimitVerifyResult.HasSpace))
            {
                await NavigateToReaderAsync();
            }
            else if (!hasNetwork)
            {
                ShowNoNetworkAlert();
            }
        }

        private async Task NavigateToReaderAsync()
        {
            // The view is dismissed before the reader opens unless the current authorization is a
            // preview.
            await DismissViewIfNotPreviewAsync();

            // The page index is prepared before navigating, so the reader opens with it already
            // set for this cover.
            _editionsRepository.InitializeCurrentPageIndexIfNeeded(Cover.Id);
            _navigationService.NavigateToReader(Cover, Authorization, false);
        }

        private async Task DismissViewIfNotPreviewAsync()
        {
            // The check compares against true so that a null Authorization still dismisses.
            // Example: Authorization null gives null != true, which dismisses; only IsPreview ==
            // true keeps the view.
            if (Authorization?.IsPreview != true)
            {
                await _navigationService.DismissViewAsync();
            }
        }

        private void ShowNoNetworkAlert()
        {
            // The dialog task is not awaited, so callers continue right after it is requested.
            _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                .WithTitle(Translations.alert_dialog_no_internet_connection_title)
                .WithMessage(Translations.alert_dialog_no_internet_connection_message)
                .WithDefaultButton(Translations.ok)
                .Build());
        }

        private async Task HandleNavigationToContentFeedAsync()
        {
            // Only the first network-state value is used, as a one-off check at the moment of the
            // click.
            bool hasNetwork = await _networkStateService.IsConnectedToNetwork().FirstAsync();

            if (hasNetwork)
            {
                await NavigateToContentFeedAsync();
            }
            else
            {
                ShowNoNetworkAlert();
            }
        }

        private async Task NavigateToContentFeedAsync()
        {
            // Unlike the reader path, this path dismisses the view whether or not the
            // authorization is a preview.
            await _navigationService.DismissViewAsync();
            _navigationService.NavigateToContentFeedView(Cover, null, false);
        }

        private void NavigateToPurchaseView()
        {
            // The analytics event is recorded before navigation and is keyed by the cover id.
            _analyticsService.TrackEvent(AnalyticsEvents.ReaderShowPurchaseView(Cover.Id));
            _navigationService.NavigateToPurchaseView(
                new PurchaseMetaData(
                    PurchaseType.Edition,
                    Cover.Id,
                    Cover.IapProductId,
                    Cover.EditionAuthorizeUrl,
                    Cover.IsSinglePurchaseRequired));
        }

        private void NavigateToVoucherView()
        {
            _navigationService.NavigateToVoucherView();
        }

        private void NavigateToSignInView()
        {
            _navigationService.NavigateToSignInView();
        }

        /// <summary>
        /// InitProperties must run before HandleEditionAuthorization. The latter may execute
        /// AuthorizeEditionCommand at once, and the Authorization pipeline has to be subscribed
        /// already to receive that first result. Error handling is wired first so that a failure of
        /// that first request is reported.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
            InitStorageLimitInteraction(disposables);
            HandleEditionAuthorization(disposables);

            // Open tracking is started without awaiting, so OnStart returns before the folder
            // check finishes.
            TrackOpenReaderAnalyticsEventsAsync().Ignore();
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Exceptions from all six commands share one path: each is logged, then shown as a
            // snackbar with the default error text. The snackbar task is not awaited.
            Observable.Merge(
                    AuthorizeEditionCommand.ThrownExceptions,
                    NavigateToReaderCommand.ThrownExceptions,
                    NavigateToContentFeedViewCommand.ThrownExceptions,
                    NavigateToPurchaseViewCommand.ThrownExceptions,
                    NavigateToVoucherViewCommand.ThrownExceptions,
                    NavigateToSignInViewCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitAuthorizationProperty(disposables);
            InitShowsProgressIndicatorProperty(disposables);
            InitIsPreviewProperty(disposables);
            InitShowsNavigateToReaderButtonProperty(disposables);
            InitShowsNavigateToArticleFeedButtonProperty(disposables);
            InitShowsNavigateToPreviewButtonProperty(disposables);
            InitShowsNavigateToPurchaseViewButtonProperty(disposables);
            InitShowsNavigateToVoucherViewButtonProperty(disposables);
            InitShowsNavigateToSignInViewButtonProperty(disposables);
            InitIsNavigateToReaderButtonPrimaryProperty(disposables);
        }

        private void InitAuthorizationProperty(CompositeDisposable disposables)
        {
            // Each authorization result replaces the property. Until the first result arrives it
            // keeps _passedAuthorization, which may be null.
            this.WhenAnyObservable(x => x.AuthorizeEditionCommand)
                .ToPropertyEx(this, x => x.Authorization, _passedAuthorization)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // True while an authorization request runs. Every button flag below is false while it
            // holds, so only the progress indicator shows.
            this.WhenAnyObservable(x => x.AuthorizeEditionCommand.IsExecuting)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        private void InitIsPreviewProperty(CompositeDisposable disposables)
        {
            // Null authorizations are filtered out, so IsPreview keeps its default false until an
            // authorization exists. Before that, the reader-side buttons apply once loading ends.
            this.WhenAnyValue(x => x.Authorization)
                .WhereNotNull()
                .Select(x => x.IsPreview)
                .ToPropertyEx(this, x => x.IsPreview)
                .DisposeWith(disposables);
        }

        private void InitShowsNavigateToReaderButtonProperty(CompositeDisposable disposables)
        {
            // The reader button shows only when nothing is loading and the edition is not a
            // preview.
            this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x && !y)
                .ToPropertyEx(this, x => x.ShowsNavigateToReaderButton)
                .DisposeWith(disposables);
        }

        private void InitShowsNavigateToArticleFeedButtonProperty(CompositeDisposable disposables)
        {
            // The content-feed button also needs the cover to enable it. Example:
            // IsContentFeedEnabled true, IsPreview false and no progress give true; a preview
            // gives false.
            this.WhenAnyValue(x => x.Cover.IsContentFeedEnabled, x => x.IsPreview, x => x.ShowsProgressIndicator, (x, y, z) => x && !y && !z)
                .ToPropertyEx(this, x => x.ShowsNavigateToContentFeedViewButton)
                .DisposeWith(disposables);
        }

        private void InitShowsNavigateToPreviewButtonProperty(CompositeDisposable disposables)
        {
            // The preview button is the mirror of the reader button: it shows when loading has
            // finished and the authorization is a preview. The single & gives the same result as
            // && on two bools.
            this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
                .ToPropertyEx(this, x => x.ShowsNavigateToPreviewButton)
                .DisposeWith(disposables);
        }

        private void InitShowsNavigateToPurchaseViewButtonProperty(CompositeDisposable disposables)
        {
            // The branding flags are read at each emission, not observed, so a settings change
            // alone does not update this button until the progress or preview state changes again.
            this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
                .Select(x => x && (_appSettingsRepository.BrandingSettings.IsIapSinglePurchaseEnabled || _appSettingsRepository.BrandingSettings.IsIapSubscriptionPurchaseEnabled))
                .ToPropertyEx(this, x => x.ShowsNavigateToPurchaseViewButton)
                .DisposeWith(disposables);
        }

        private void InitShowsNavigateToVoucherViewButtonProperty(CompositeDisposable disposables)
        {
            // Unlike the purchase button, the voucher setting is observed with WhenAnyValue on the
            // repository instead of being read once.
            this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
                .CombineLatestAsAnd(_appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsVoucherEnabled))
                .ToPropertyEx(this, x => x.ShowsNavigateToVoucherViewButton)
                .DisposeWith(disposables);
        }

        private void InitShowsNavigateToSignInViewButtonProperty(CompositeDisposable disposables)
        {
            // Sign-in additionally depends on the current user being anonymous, observed from the
            // users repository, and on the sign-in branding flag.
            this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.IsPreview, (x, y) => !x & y)
                .CombineLatestAsAnd(_usersRepository.IsCurrentUserAnonymous(), _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsSignInEnabled))
                .ToPropertyEx(this, x => x.ShowsNavigateToSignInViewButton)
                .DisposeWith(disposables);
        }

        private void InitIsNavigateToReaderButtonPrimaryProperty(CompositeDisposable disposables)
        {
            // The reader button is primary only when it is shown and the content-feed button is
            // not. Example: both shown makes the reader button secondary.
            this.WhenAnyValue(x => x.ShowsNavigateToReaderButton, x => x.ShowsNavigateToContentFeedViewButton, (x, y) => x && !y)
                .ToPropertyEx(this, x => x.IsNavigateToReaderButtonPrimary)
                .DisposeWith(disposables);
        }

        private void InitStorageLimitInteraction(CompositeDisposable disposables)
        {
            // When the storage service raises its interaction, the user's answer from the limit
            // dialog becomes the interaction output. Disposing the registration removes this
            // handler.
            _storageService.Interaction.RegisterHandler(async x =>
            {
                var verifyResult = await _userInteractionService.ShowVerifyStorageLimitDialogAsync();
                x.SetOutput(verifyResult);
            }).DisposeWith(disposables);
        }

        private void HandleEditionAuthorization(CompositeDisposable disposables)
        {
            // Authorization is requested again whenever a purchase, voucher or login view closes,
            // because those flows can change access. It is also requested once at start when no
            // authorization was passed in. Triggers that arrive while the command is still running
            // are skipped by InvokeCommand.
            Observable.Merge(
                    _lifecycleService.ClosedViewSignals.Where(x => x == "purchase" || x == "voucher" || x == "login").ToSignal(),
                    _passedAuthorization == null ? Observables.Unit : Observable.Never<Unit>())
                .InvokeCommand(AuthorizeEditionCommand)
                .DisposeWith(disposables);
        }

        private async Task TrackOpenReaderAnalyticsEventsAsync()
        {
            // The event's new-download flag is the negation of the folder's existence at open
            // time.
            bool isCoverAlreadyDownloaded = await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(Cover.Id));
            _analyticsService.TrackEvent(AnalyticsEvents.OpenReader(Cover.Id, !isCoverAlreadyDownloaded));
        }

        /// <summary>
        /// The close event is tracked without waiting for it, so base disposal runs at once; an
        /// exception while tracking is logged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            TrackCloseReaderAnalyticsEventsAsync().Ignore();

            base.Dispose(disposing);
        }

        private async Task TrackCloseReaderAnalyticsEventsAsync()
        {
            // The first value of each repository stream is used. The stored index is zero-based,
            // so index 0 is reported as page 1.
            int currentPage = await _editionsRepository.GetCurrentPageIndexOfEdition(Cover.Id).FirstAsync();
            bool isPreview = await _editionsRepository.IsEditionPreview(Cover.Id).FirstAsync();
            _analyticsService.TrackEvent(AnalyticsEvents.CloseReader(Cover, currentPage + 1, isPreview));
        }

        [ObservableAsProperty]
        private EditionAuthorizeResponse Authorization { get; }

        [ObservableAsProperty]
        private bool IsPreview { get; }

        /// <summary>
        /// Set once in InitCommands. WhenAnyObservable watches this property, so the wiring follows
        /// whatever command it holds when OnStart runs.
        /// </summary>
        private ReactiveCommand<Unit, EditionAuthorizeResponse> AuthorizeEditionCommand { get; set; }

        public Cover Cover { get; }

        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty]
        public bool ShowsNavigateToReaderButton { get; }

        [ObservableAsProperty]
        public bool ShowsNavigateToPreviewButton { get; }

        [ObservableAsProperty]
        public bool ShowsNavigateToContentFeedViewButton { get; }

        [ObservableAsProperty]
        public bool ShowsNavigateToPurchaseViewButton { get; }

        [ObservableAsProperty]
        public bool ShowsNavigateToVoucherViewButton { get; }

        [ObservableAsProperty]
        public bool ShowsNavigateToSignInViewButton { get; }

        [ObservableAsProperty]
        public bool IsNavigateToReaderButtonPrimary { get; }

        /// <summary>
        /// Assigned once in InitCommands; the private setters keep replacement inside this class.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NavigateToContentFeedViewCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NavigateToPurchaseViewCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NavigateToVoucherViewCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NavigateToSignInViewCommand { get; private set; }
    }
}

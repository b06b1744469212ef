/*
 * View model for a help screen: it exposes the public user id, a progress flag and a layout flag
 * as reactive properties, plus commands that open a help carousel, delete the user after
 * confirmation, compose a feedback mail and show a client-information dialog. The constructor
 * takes injected services or resolves them from Splat's Locator, then builds the commands. OnStart
 * later wires error handling and the reactive properties into a CompositeDisposable, so their
 * subscriptions live only until it is disposed. The commands must exist before OnStart, because
 * the error handling subscribes to their ThrownExceptions.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Device;
using DorleVan.Models.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using static System.String;

namespace DorleVan.ViewModels
{
    public sealed class HelpViewModel : ViewModelBase, IHelpViewModel
    {
        #region -- Private members --

        private readonly DeviceInfo _deviceInfo;
        private readonly IEmailService _emailService;
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUsersRepository _usersRepository;

        #endregion


        #region -- Public members --

        /// <summary>
        /// Generated by ReactiveUI.Fody and fed in InitPublicUserIdProperty; until that runs and
        /// the repository emits, it holds its default, which the mail body and info dialog then
        /// include.
        /// </summary>
        [ObservableAsProperty] public string PublicUserId { get; }
        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }
        [ObservableAsProperty] public bool ShowsAppGesturesLayout { get; }
        /// <summary>
        /// Computed on each read by passing DorleVanVersion to the version translation through
        /// WithParams.
        /// </summary>
        public string AppVersionText => Translations.version.WithParams(_deviceInfo.DorleVanVersion);

        #region -- Command properties --

        /// <summary>
        /// Setters are private because InitCommands assigns these after the constructor has set up
        /// the services the command actions use.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NavigateToHelpOverlayCarouselCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> DeleteUserCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SendFeedbackMailCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ShowClientInfoCommand { get; private set; }

        #endregion


        /// <summary>
        /// Only deviceInfo is required; each service left null is looked up in Locator.Current, so
        /// tests can pass their own instances and the app can rely on registration.
        /// bindingScheduler goes to the base class.
        /// </summary>
        public HelpViewModel(
            DeviceInfo deviceInfo,
            IEmailService emailService = null,
            INavigationService navigationService = null,
            INetworkStateService networkStateService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IUsersRepository usersRepository = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler: bindingScheduler)
        {
            // DI
            _deviceInfo = deviceInfo;
            _emailService = emailService ?? Locator.Current.GetService<IEmailService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();

            // Init
            InitCommands();
            Initialize();
        }

        #endregion

        #region -- Private helpers --

        private void InitCommands()
        {
            NavigateToHelpOverlayCarouselCommand = ReactiveCommand.Create(NavigateToHelpOverlayCarousel);

            // CreateFromObservable keeps IsExecuting true for the whole confirm, delete and
            // acknowledge chain, which is what ShowsProgressIndicator follows.
            DeleteUserCommand = ReactiveCommand.CreateFromObservable(DeleteUser);

            SendFeedbackMailCommand = ReactiveCommand.Create(SendFeedbackMail);
            ShowClientInfoCommand = ReactiveCommand.CreateFromTask(ShowClientInformationDialogAsync);
        }

        private void NavigateToHelpOverlayCarousel()
        {
            _navigationService.NavigateToHelpOverlayCarouselView();
        }

        /// <summary>
        /// The confirmation result gates the chain: only 0 continues, and any other value makes the
        /// observable complete empty, so nothing is deleted and no second dialog appears. Each
        /// value from the repository's DeleteUser then opens the user-deleted dialog.
        /// </summary>
        private IObservable<Unit> DeleteUser()
        {
            return ShowDeleteUserDialogAsync()
                .ToObservable()
                .Where(x => x == 0)
                .SelectMany(_ => _usersRepository.DeleteUser())
                .SelectMany(_ => ShowUserDeletedDialogAsync().ToObservable());
        }

        /// <summary>
        /// Returns the dialog result that DeleteUser tests against 0; the dialog offers a cancel
        /// and a default button.
        /// </summary>
        private Task<int> ShowDeleteUserDialogAsync()
        {
            return _userInteractionService.ShowAsDialogAsync(
                new UserInfoBuilder()
                    .WithTitle(Translations.alert_dialog_delete_user_title)
                    .WithMessage(Translations.alert_dialog_delete_user_message)
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.ok)
                    .Build());
        }

        /// <summary>
        /// Has only a default button, so its result is not inspected.
        /// </summary>
        private Task ShowUserDeletedDialogAsync()
        {
            return _userInteractionService.ShowAsDialogAsync(
                new UserInfoBuilder()
                    .WithTitle(Translations.alert_dialog_user_deleted_title)
                    .WithMessage(Translations.alert_dialog_user_deleted_message)
                    .WithDefaultButton(Translations.ok)
                    .Build());
        }

        /// <summary>
        /// The subject combines the app name with the environment from DeviceInfo, and the
        /// recipient comes from the branding settings. The returned task is not awaited.
        /// </summary>
        private void SendFeedbackMail()
        {
            _emailService.ComposePlainAsync(
                Translations.feedback_mail_subject.WithParams(Translations.app_name, _deviceInfo.Environment),
                GetFeedbackMailBody(),
                _appSettingsRepository.BrandingSettings.FeedbackMailRecipient);
        }

        /// <summary>
        /// Uses the same device details as GetClientInformationText, but formats them through the
        /// feedback_mail_body translation instead of fixed labels.
        /// </summary>
        private string GetFeedbackMailBody()
        {
            return Translations.feedback_mail_body.WithParams(
                _deviceInfo.DorleVanVersion,
                _deviceInfo.AppIdentifier,
                PublicUserId,
                _deviceInfo.DeviceModel,
                _deviceInfo.OsVersion,
                _deviceInfo.DeviceManufacturer,
                _deviceInfo.UUID,
                _networkStateService.CurrentConnectionType.ToString());
        }

        /// <summary>
        /// Everything set up here is added to disposables, so disposing that collection stops the
        /// error handler and the three reactive properties together.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Exceptions from all four commands are merged into one stream, logged, and each one
            // shows the same generic error dialog with the exception attached.
            NavigateToHelpOverlayCarouselCommand.ThrownExceptions
                .Merge(DeleteUserCommand.ThrownExceptions)
                .Merge(SendFeedbackMailCommand.ThrownExceptions)
                .Merge(ShowClientInfoCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e =>
                {
                    _userInteractionService.ShowErrorDialogAsync(
                        Translations.error_default,
                        e);
                })
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitShowsProgressIndicatorProperty(disposables);
            InitShowsAppUsageLayoutProperty(disposables);
            InitPublicUserIdProperty(disposables);
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows the DeleteUserCommand property and switches to its
            // IsExecuting stream, so the indicator is true only while a delete is running.
            this.WhenAnyObservable(x => x.DeleteUserCommand.IsExecuting)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        private void InitShowsAppUsageLayoutProperty(CompositeDisposable disposables)
        {
            // WhenAnyValue reacts to changes of BrandingSettings or of its IsEditionsEnabled
            // value, and mirrors the result into ShowsAppGesturesLayout.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsEditionsEnabled)
                .ToPropertyEx(this, x => x.ShowsAppGesturesLayout)
                .DisposeWith(disposables);
        }

        private void InitPublicUserIdProperty(CompositeDisposable disposables)
        {
            // The id is passed through WhereNotEmpty before it is assigned to PublicUserId.
            _usersRepository
                .GetCurrentPublicUserId()
                .WhereNotEmpty()
                .ToPropertyEx(this, x => x.PublicUserId)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The title is a fixed English string while the button text is translated; the message is
        /// built when the command runs, so it shows the current PublicUserId and connection type.
        /// </summary>
        private async Task ShowClientInformationDialogAsync()
        {
            await _userInteractionService.ShowAsDialogAsync(
                new UserInfoBuilder()
                    .WithTitle("Client information")
                    .WithMessage(GetClientInformationText())
                    .WithDefaultButton(Translations.ok)
                    .Build());
        }

        /// <summary>
        /// Produces one labelled line per value, each ending in a newline; the connection type is
        /// converted to text by the interpolation.
        /// </summary>
        private string GetClientInformationText()
        {
            return
                $"App Version: {_deviceInfo.DorleVanVersion}\n" +
                $"Package Name: {_deviceInfo.AppIdentifier}\n" +
                $"Public ID: {PublicUserId}\n" +
                $"Device Model: {_deviceInfo.DeviceModel}\n" +
                $"OS-Version: {_deviceInfo.OsVersion}\n" +
                $"Device Manufacturer: {_deviceInfo.DeviceManufacturer}\n" +
                $"Device Id: {_deviceInfo.UUID}\n" +
                $"Network: {_networkStateService.CurrentConnectionType}\n";
        }

        #endregion
    }
}

/*
 * Backs the help screen: it opens the help carousel, deletes the current user after a confirmation
 * dialog, composes a feedback mail and shows a dialog of client details. Services come from
 * constructor arguments or, when those are null, from the Splat locator. Commands are created in
 * the constructor, and OnStart then wires one shared error dialog for all four commands and binds
 * three read-only properties to observables. The feedback mail body and the client information
 * text both read the device info, the public user id and the current connection type.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Genesis.Logging;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class HelpViewModel : ViewModelBase, IHelpViewModel
{
    /// <summary>
    /// Supplies the version, identifiers and device details shown in the version text, the feedback
    /// mail and the client information dialog.
    /// </summary>
    private readonly DeviceInfo _deviceInfo;
    private readonly IEmailService _emailService;
    private readonly INavigationService _navigationService;
    private readonly INetworkStateService _networkStateService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IUsersRepository _usersRepository;

    [ObservableAsProperty]
    public string? PublicUserId { get; }

    [ObservableAsProperty]
    public bool ShowsProgressIndicator { get; }

    [ObservableAsProperty]
    public bool ShowsAppGesturesLayout { get; }

    /// <summary>
    /// Rebuilt on every read from the device's version through the translated version template.
    /// </summary>
    public string AppVersionText => Translations.version.WithParams(_deviceInfo.DorleVanVersion);

    public ReactiveCommand<Unit, Unit> NavigateToHelpOverlayCarouselCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> DeleteUserCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> SendFeedbackMailCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> ShowClientInfoCommand { get; private set; } = null!;

    /// <summary>
    /// Every parameter but deviceInfo may be omitted, so tests can inject substitutes while the app
    /// falls back to the locator.
    /// </summary>
    public HelpViewModel(
        DeviceInfo deviceInfo,
        IEmailService? emailService = null,
        INavigationService? navigationService = null,
        INetworkStateService? networkStateService = null,
        IUserInteractionService? userInteractionService = null,
        IAppSettingsRepository? appSettingsRepository = null,
        IUsersRepository? usersRepository = null,
        IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
        _deviceInfo = deviceInfo;

        _emailService = emailService ?? Locator.Current.GetService<IEmailService>();
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _networkStateService = networkStateService ?? Locator.Current.GetService<INetworkStateService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();

        // The commands are assigned here, before Initialize runs, because OnStart reads their
        // ThrownExceptions and IsExecuting.
        InitCommands();
        Initialize();
    }

    private void InitCommands()
    {
        NavigateToHelpOverlayCarouselCommand = ReactiveCommand.Create(NavigateToHelpOverlayCarousel);
        DeleteUserCommand = ReactiveCommand.CreateFromObservable(DeleteUser);
        SendFeedbackMailCommand = ReactiveCommand.Create(SendFeedbackMail);
        ShowClientInfoCommand = ReactiveCommand.CreateFromTask(ShowClientInformationDialogAsync);
    }

    private void NavigateToHelpOverlayCarousel()
    {
        _navigationService.NavigateToHelpOverlayCarouselView();
    }

    /// <summary>
    /// The chain only goes on when the confirmation dialog returns 0. Any other result completes
    /// the observable without a value, so no delete call and no second dialog follow. The
    /// user-deleted dialog is shown once for each value the repository's delete observable emits.
    /// </summary>
    private IObservable<Unit> DeleteUser()
    {
        return ShowDeleteUserDialogAsync()
            .ToObservable()
            .Where(x => x == 0)
            .SelectMany(_ => _usersRepository.DeleteUser())
            .SelectMany(_ => ShowUserDeletedDialogAsync().ToObservable());
    }

    private Task<int> ShowDeleteUserDialogAsync()
    {
        return _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
            .WithTitle(Translations.alert_dialog_delete_user_title)
            .WithMessage(Translations.alert_dialog_delete_user_message)
            .WithCancelButton(Translations.cancel)
            .WithDefaultButton(Translations.ok)
            .Build());
    }

    private Task ShowUserDeletedDialogAsync()
    {
        return _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
            .WithTitle(Translations.alert_dialog_user_deleted_title)
            .WithMessage(Translations.alert_dialog_user_deleted_message)
            .WithDefaultButton(Translations.ok)
            .Build());
    }

    /// <summary>
    /// The subject is filled with the app name and environment. The recipient comes from the
    /// branding settings as they stand when the command runs.
    /// </summary>
    private void SendFeedbackMail()
    {
        _emailService.ComposePlainAsync(
            Translations.feedback_mail_subject.WithParams(Translations.app_name, _deviceInfo.Environment),
            GetFeedbackMailBody(),
            _appSettingsRepository.BrandingSettings.FeedbackMailRecipient);
    }

    /// <summary>
    /// The arguments are positional and must stay in the order the translated body template
    /// expects. PublicUserId is still null if the repository has not yet produced a value that
    /// passes WhereNotEmpty.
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

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitCommandErrorHandling(disposables);
        InitProperties(disposables);
    }

    private void InitCommandErrorHandling(CompositeDisposable disposables)
    {
        // All four commands share one subscription to their ThrownExceptions, so a failure in any
        // of them is logged and then shown in the same default error dialog. Because these
        // exceptions are observed here, ReactiveUI does not pass them on to its default exception
        // handler. The subscription is disposed along with the disposables passed to OnStart.
        NavigateToHelpOverlayCarouselCommand.ThrownExceptions
            .Merge(DeleteUserCommand.ThrownExceptions)
            .Merge(SendFeedbackMailCommand.ThrownExceptions)
            .Merge(ShowClientInfoCommand.ThrownExceptions)
            .LogThrownException()
            .SubscribeSafe(e => { _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e); })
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
        // IsExecuting stays true until the whole delete observable completes. The progress
        // indicator therefore also shows while the confirmation and user-deleted dialogs are open.
        this.WhenAnyObservable(x => x.DeleteUserCommand.IsExecuting)
            .ToPropertyEx(this, x => x.ShowsProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitShowsAppUsageLayoutProperty(CompositeDisposable disposables)
    {
        // The nested property path follows changes both to BrandingSettings and to its
        // IsEditionsEnabled flag.
        _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsEditionsEnabled)
            .ToPropertyEx(this, x => x.ShowsAppGesturesLayout)
            .DisposeWith(disposables);
    }

    private void InitPublicUserIdProperty(CompositeDisposable disposables)
    {
        // Empty ids are filtered out before they reach PublicUserId, so the property keeps its
        // last accepted value, or null before the first one.
        _usersRepository.GetCurrentPublicUserId()
            .WhereNotEmpty()
            .ToPropertyEx(this, x => x.PublicUserId)
            .DisposeWith(disposables);
    }

    private async Task ShowClientInformationDialogAsync()
    {
        // Unlike the other dialogs, this title is a fixed English string and is not taken from
        // Translations.
        await _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
            .WithTitle("Client information")
            .WithMessage(GetClientInformationText())
            .WithDefaultButton(Translations.ok)
            .Build());
    }

    /// <summary>
    /// Builds one "Label: value" line per entry, each ending in a newline, including the last. It
    /// uses the same fields as the feedback mail body, with the connection type formatted through
    /// interpolation.
    /// </summary>
    private string GetClientInformationText()
    {
        return $"App Version: {_deviceInfo.DorleVanVersion}\n" +
               $"Package Name: {_deviceInfo.AppIdentifier}\n" +
               $"Public ID: {PublicUserId}\n" +
               $"Device Model: {_deviceInfo.DeviceModel}\n" +
               $"OS-Version: {_deviceInfo.OsVersion}\n" +
               $"Device Manufacturer: {_deviceInfo.DeviceManufacturer}\n" +
               $"Device Id: {_deviceInfo.UUID}\n" +
               $"Network: {_networkStateService.CurrentConnectionType}\n";
    }
}

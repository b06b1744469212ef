using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Users;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Unit = System.Reactive.Unit;

namespace DorleVan.Shared.ViewModels;

public sealed class SignInViewModel : ViewModelBase, ISignInViewModel
{
    #region Private Fields

    /// <summary>
    /// Screen identifier passed into the login analytics event.
    /// </summary>
    private readonly string _openedFrom;

    private readonly IAnalyticsService _analyticsService;
    private readonly INavigationService _navigationService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IUsersRepository _usersRepository;

    private readonly IScheduler _mainScheduler;
    /// <summary>
    /// Backs FinishViewSignals, which is exposed through AsObservable so subscribers can listen but
    /// cannot push values themselves.
    /// </summary>
    private readonly ISubject<Unit> _finishViewSignalsSubject;

    /// <summary>
    /// Not exposed to the view; it runs only through HandleRegisterButtonTapCommand once the
    /// registration form is visible and valid.
    /// </summary>
    private ReactiveCommandBase<Unit, Unit> _registerUserCommand;

    #endregion
    #region Public Properties

    [Reactive]
    public string Email { get; set; }

    [Reactive]
    public string Password { get; set; }

    [Reactive]
    public string PasswordConfirm { get; set; }

    /// <summary>
    /// Assigned by the view. WhenAnyObservable in InitShowsRegistrationFormProperty follows
    /// whichever observable is currently assigned, and each emission hides the registration form.
    /// </summary>
    [Reactive]
    public IObservable<Unit> BackSignals { private get; set; }

    /// <summary>
    /// Plain computed property with no change notification, read from branding settings each time
    /// it is accessed.
    /// </summary>
    public bool ShowsBackButton => !_appSettingsRepository.BrandingSettings.IsLoginFirstEnabled;

    [ObservableAsProperty]
    public bool ShowsRegistrationButton { get; }

    [ObservableAsProperty]
    public bool ShowsPasswordResetButton { get; }

    [ObservableAsProperty]
    public bool ShowsRegistrationForm { get; }

    [ObservableAsProperty]
    public bool ShowsProgressIndicator { get; }

    [ObservableAsProperty]
    public bool ShowsEmailError { get; }

    [ObservableAsProperty]
    public bool ShowsPasswordError { get; }

    [ObservableAsProperty]
    public bool ShowsPasswordConfirmError { get; }

    /// <summary>
    /// Private validity flags that feed the commands' canExecute and the public error flags.
    /// </summary>
    [ObservableAsProperty]
    private bool IsEmailValid { get; }

    [ObservableAsProperty]
    private bool IsPasswordValid { get; }

    [ObservableAsProperty]
    private bool IsPasswordConfirmValid { get; }

    public IObservable<Unit> FinishViewSignals => _finishViewSignalsSubject.AsObservable();

    public ReactiveCommand<Unit, Unit> HandleRegisterButtonTapCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> LoginUserCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> ResetPasswordCommand { get; private set; }

    #endregion
    #region Constructors

    public SignInViewModel(
        string openedFrom,
        IAnalyticsService analyticsService = null,
        INavigationService navigationService = null,
        IUserInteractionService userInteractionService = null,
        IAppSettingsRepository appSettingsRepository = null,
        IUsersRepository usersRepository = null,
        IScheduler mainScheduler = null,
        IScheduler bindingScheduler = null)
        : base(bindingScheduler)
    {
        // Once OnStart wires validation, these empty values make every validity flag false and
        // every error flag true, so login and registration start disabled.
        Email = string.Empty;
        Password = string.Empty;
        PasswordConfirm = string.Empty;

        _openedFrom = openedFrom;

        // Each dependency that is not injected is resolved from Splat's Locator, so callers such
        // as tests can pass their own.
        _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();

        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
        _finishViewSignalsSubject = new Subject<Unit>();

        // The commands are built here, before OnStart, because the progress, form-visibility and
        // success subscriptions set up there observe them.
        InitCommands();
        Initialize();
    }

    #endregion
    #region Override Methods

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitValidationProperties(disposables);
        InitOtherProperties(disposables);
        InitSuccessDialogTriggers(disposables);
    }

    #endregion
    #region Private Methods

    #region Commands

    private void InitCommands()
    {
        InitHandleRegisterButtonTapCommand();
        InitRegisterUserCommand();
        InitLoginUserCommand();
        InitResetPasswordCommand();
    }

    private void InitHandleRegisterButtonTapCommand()
    {
        // Enabled while the form is hidden, so the first tap can reveal it. Once the form is
        // shown, it needs a non-empty email and a matching, non-empty password. For example, with
        // the form hidden the result is true whatever the fields hold; with the form shown and an
        // empty email it is false.
        var canExecute = this
            .WhenAnyValue(
                x => x.ShowsRegistrationForm,
                x => x.IsEmailValid,
                x => x.IsPasswordConfirmValid,
                (x, y, z) => !x || (y && z));

        // With external registration, every tap opens the external page. Otherwise, the
        // registration call runs only when the form is shown and valid. DefaultIfEmpty makes a tap
        // that skips registration still emit a Unit, and that output is what
        // InitShowsRegistrationFormProperty uses to reveal the form.
        HandleRegisterButtonTapCommand = _appSettingsRepository.BrandingSettings.IsExternalRegistrationEnabled
            ? ReactiveCommand.CreateFromObservable(NavigateToExternalUserRegistration)
            : ReactiveCommand.CreateFromObservable(
                () => Observable
                    .Return(ShowsRegistrationForm && IsEmailValid && IsPasswordConfirmValid)
                    .WhereIsTrue()
                    .SelectMany(_ => _registerUserCommand.Execute())
                    .DefaultIfEmpty(),
                canExecute,
                _mainScheduler);
    }

    /// <summary>
    /// Opens the branded registration URL in the in-app browser; no user is registered by this view
    /// model in this mode.
    /// </summary>
    private IObservable<Unit> NavigateToExternalUserRegistration()
    {
        _navigationService.NavigateToInternalBrowser(_appSettingsRepository.BrandingSettings.ExternalRegistrationUrl);
        return Observables.Unit;
    }

    private void InitRegisterUserCommand()
    {
        var canExecute = this
            .WhenAnyValue(
                x => x.IsEmailValid,
                x => x.IsPasswordConfirmValid,
                (x, y) => x && y);

        // Sends the entered email and password; on failure an error dialog with the
        // registration-failed text is shown, and the error is then passed to CatchAndLogException.
        _registerUserCommand = ReactiveCommand.CreateFromObservable(
            () => _usersRepository
                .RegisterUser(new User(Email, Password))
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.toast_register_failed, e))
                .CatchAndLogException(),
            canExecute,
            _mainScheduler);
    }

    private void InitLoginUserCommand()
    {
        // Login is possible only while the registration form is hidden and both email and password
        // are non-empty.
        var canExecute = this
            .WhenAnyValue(
                x => x.ShowsRegistrationForm,
                x => x.IsEmailValid,
                x => x.IsPasswordValid,
                (x, y, z) => !x && y && z);

        LoginUserCommand = ReactiveCommand.CreateFromObservable(LoginUser, canExecute, _mainScheduler);
    }

    private IObservable<Unit> LoginUser()
    {
        // Tracked on every login attempt, before its result is known.
        _analyticsService.TrackEvent(AnalyticsEvents.TapLogin(_openedFrom));

        return _usersRepository
            .LoginUser(new User(Email, Password))
            .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.toast_login_failed, e))
            .CatchAndLogException();
    }

    private void InitResetPasswordCommand()
    {
        // Created without a canExecute observable, so the command stays available whether or not
        // the reset button is shown.
        ResetPasswordCommand = ReactiveCommand.Create(ResetPassword, outputScheduler: _mainScheduler);
    }

    private Unit ResetPassword()
    {
        _navigationService.NavigateToInternalBrowser(_appSettingsRepository.BrandingSettings.PasswordResetUrl);
        return Unit.Default;
    }

    #endregion

    #region Observables

    private void InitValidationProperties(CompositeDisposable disposables)
    {
        InitIsEmailValidProperty(disposables);
        InitIsPasswordValidProperty(disposables);
        InitIsPasswordConfirmValidProperty(disposables);
    }

    private void InitIsEmailValidProperty(CompositeDisposable disposables)
    {
        // Valid means only non-empty; the format of the address is not checked here.
        this
            .WhenAnyValue(x => x.Email)
            .Select(x => !string.IsNullOrEmpty(x))
            .ToPropertyEx(this, x => x.IsEmailValid)
            .DisposeWith(disposables);
    }

    private void InitIsPasswordValidProperty(CompositeDisposable disposables)
    {
        this
            .WhenAnyValue(x => x.Password)
            .Select(x => !string.IsNullOrEmpty(x))
            .ToPropertyEx(this, x => x.IsPasswordValid)
            .DisposeWith(disposables);
    }

    private void InitIsPasswordConfirmValidProperty(CompositeDisposable disposables)
    {
        // True only when both passwords are equal by ordinal comparison and the password is
        // non-empty. For example, "abc" with "abc" gives true, "abc" with "abC" gives false, and
        // two empty strings give false because IsPasswordValid is false.
        this
            .WhenAnyValue(x => x.Password, x => x.PasswordConfirm, x => x.IsPasswordValid, (x, y, z) => string.Equals(x, y) && z)
            .ToPropertyEx(this, x => x.IsPasswordConfirmValid)
            .DisposeWith(disposables);
    }

    private void InitOtherProperties(CompositeDisposable disposables)
    {
        InitShowsRegistrationButtonProperty(disposables);
        InitShowsPasswordResetButtonProperty(disposables);
        InitShowsRegistrationFormProperty(disposables);
        InitShowsProgressIndicatorProperty(disposables);
        InitShowsErrorProperties(disposables);
    }

    private void InitShowsRegistrationButtonProperty(CompositeDisposable disposables)
    {
        // Follows the repository's branding settings through WhenAnyValue, so the button reflects
        // changes to the setting.
        _appSettingsRepository
            .WhenAnyValue(x => x.BrandingSettings.IsRegistrationEnabled)
            .ToPropertyEx(this, x => x.ShowsRegistrationButton)
            .DisposeWith(disposables);
    }

    private void InitShowsPasswordResetButtonProperty(CompositeDisposable disposables)
    {
        _appSettingsRepository
            .WhenAnyValue(x => x.BrandingSettings.IsPasswordResetEnabled)
            .ToPropertyEx(this, x => x.ShowsPasswordResetButton)
            .DisposeWith(disposables);
    }

    private void InitShowsRegistrationFormProperty(CompositeDisposable disposables)
    {
        // A tap that finds the form hidden, with external registration disabled, sets the flag to
        // true; the Where reads the flag at the time of the tap, so later taps with the form shown
        // leave it unchanged. Any back signal sets the flag to false. Until either source emits,
        // the flag keeps its default of false.
        Observable
            .Merge(
                this
                    .WhenAnyObservable(x => x.HandleRegisterButtonTapCommand)
                    .Where(_ => !ShowsRegistrationForm && !_appSettingsRepository.BrandingSettings.IsExternalRegistrationEnabled)
                    .ToTrue(),
                this
                    .WhenAnyObservable(x => x.BackSignals)
                    .ToFalse())
            .ToPropertyEx(this, x => x.ShowsRegistrationForm)
            .DisposeWith(disposables);
    }

    private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
    {
        // CombineLatest emits only after both IsExecuting streams have produced a value; the
        // indicator is then on while either registration or login is running.
        this
            .WhenAnyObservable(x => x._registerUserCommand.IsExecuting)
            .CombineLatest(
                this.WhenAnyObservable(x => x.LoginUserCommand.IsExecuting),
                (x, y) => x || y)
            .ToPropertyEx(this, x => x.ShowsProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitShowsErrorProperties(CompositeDisposable disposables)
    {
        // The error flags are plain negations of validity, so they are already true for empty
        // fields before the user types anything.
        this
            .WhenAnyValue(x => x.IsEmailValid)
            .Negate()
            .ToPropertyEx(this, x => x.ShowsEmailError)
            .DisposeWith(disposables);

        this
            .WhenAnyValue(x => x.IsPasswordValid)
            .Negate()
            .ToPropertyEx(this, x => x.ShowsPasswordError)
            .DisposeWith(disposables);

        this
            .WhenAnyValue(x => x.IsPasswordConfirmValid)
            .Negate()
            .ToPropertyEx(this, x => x.ShowsPasswordConfirmError)
            .DisposeWith(disposables);
    }

    private void InitSuccessDialogTriggers(CompositeDisposable disposables)
    {
        // Any output from registration or login, the two paths that can sign a user in, tells the
        // view to finish.
        Observable
            .Merge(
                this.WhenAnyObservable(x => x._registerUserCommand),
                this.WhenAnyObservable(x => x.LoginUserCommand))
            .SubscribeSafe(_ => _finishViewSignalsSubject.OnNext(Unit.Default))
            .DisposeWith(disposables);
    }

    #endregion
    #endregion
}

/*
 * Runs a sign-in screen that can also act as a registration form. Email, Password and
 * PasswordConfirm feed validation flags, and those flags gate the login, registration and
 * register-tap commands as well as the error and visibility flags. Commands are built in the
 * constructor; the derived properties are subscribed in OnStart and tied to the disposables it
 * receives. A register tap first reveals the form and, once the form is shown and valid, runs the
 * private registration command. Each result from login or registration is pushed out through
 * FinishViewSignals.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Models.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class SignInViewModel : ViewModelBase, ISignInViewModel
    {
        private readonly string _openedFrom;
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Backs FinishViewSignals; only InitSuccessDialogTriggers pushes into it.
        /// </summary>
        private readonly ISubject<Unit> _finishViewSignalsSubject;
        /// <summary>
        /// Not exposed to the view: it runs only through HandleRegisterButtonTapCommand, and
        /// OnStart watches its IsExecuting and its results.
        /// </summary>
        private ReactiveCommandBase<Unit, Unit> _registerUserCommand;

        /// <summary>
        /// Each service left null is resolved from the Splat locator. The main scheduler is taken
        /// from the resolved ISchedulerService when none is supplied, and bindingScheduler goes
        /// straight to the base class.
        /// </summary>
        public SignInViewModel(
            string openedFrom,
            IAnalyticsService analyticsService = default,
            INavigationService navigationService = default,
            IUserInteractionService userInteractionService = default,
            IAppSettingsRepository appSettingsRepository = default,
            IUsersRepository usersRepository = default,
            IScheduler mainScheduler = default,
            IScheduler bindingScheduler = default) : base(bindingScheduler)
        {
            // The validators treat null and empty alike, so starting from empty strings only gives
            // bindings non-null text.
            Email = string.Empty;
            Password = string.Empty;
            PasswordConfirm = string.Empty;

            _openedFrom = openedFrom;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

            _finishViewSignalsSubject = new Subject<Unit>();

            // The OnStart subscriptions read HandleRegisterButtonTapCommand, LoginUserCommand and
            // _registerUserCommand, so those must already be set when they run.
            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            InitHandleRegisterButtonTapCommand();
            InitRegisterUserCommand();
            InitLoginUserCommand();
            InitResetPasswordCommand();
        }

        private void InitHandleRegisterButtonTapCommand()
        {
            // Enabled whenever the form is hidden, because that tap only reveals it. Once the form
            // is shown, it needs a non-empty email and a matching non-empty confirmation. Example:
            // form shown, Email "a", Password "x", PasswordConfirm "y" gives false.
            IObservable<bool> canExecute = this.WhenAnyValue(
                x => x.ShowsRegistrationForm,
                x => x.IsEmailValid,
                x => x.IsPasswordConfirmValid,
                (x, y, z) => !x || (y && z));

            // The branch is picked once here, so a later change to IsExternalRegistrationEnabled
            // does not switch behaviour. In the in-app branch, a tap while the form is hidden
            // gives false, which WhereIsTrue filters out. DefaultIfEmpty then still emits one
            // Unit, and InitShowsRegistrationFormProperty turns that Unit into showing the form. A
            // tap with the form shown and valid runs _registerUserCommand instead.
            HandleRegisterButtonTapCommand = _appSettingsRepository.BrandingSettings.IsExternalRegistrationEnabled
                ? ReactiveCommand.CreateFromObservable(NavigateToExternalUserRegistration)
                : ReactiveCommand.CreateFromObservable(() => Observable
                    .Return(ShowsRegistrationForm && IsEmailValid && IsPasswordConfirmValid)
                    .WhereIsTrue()
                    .SelectMany(_ => _registerUserCommand.Execute())
                    .DefaultIfEmpty(), canExecute, _mainScheduler);
        }

        /// <summary>
        /// Opens the configured external registration URL as soon as the command invokes this. No
        /// canExecute is passed, so the command is always enabled.
        /// </summary>
        private IObservable<Unit> NavigateToExternalUserRegistration()
        {
            _navigationService.NavigateToInternalBrowser(_appSettingsRepository.BrandingSettings.ExternalRegistrationUrl);
            return Observables.Unit;
        }

        private void InitRegisterUserCommand()
        {
            // Repeats the validity check, so registration cannot start with an empty email or
            // mismatched passwords even when called from the tap command.
            var canExecute = this.WhenAnyValue(x => x.IsEmailValid, x => x.IsPasswordConfirmValid, (x, y) => x && y);

            // The User is built from Email and Password at execution time. On failure, the
            // register-failed dialog is shown before the error reaches CatchAndLogException.
            _registerUserCommand = ReactiveCommand.CreateFromObservable(() => _usersRepository
				.RegisterUser(new User(Email, Password))
				.DoOnError(e => { _userInteractionService.ShowErrorDialogAsync(Translations.toast_register_failed, e); })
                .CatchAndLogException(), canExecute, _mainScheduler);
        }

        private void InitLoginUserCommand()
        {
            // Login is allowed only while the registration form is hidden and both email and
            // password are non-empty.
            IObservable<bool> canExecute = this.WhenAnyValue(
                x => x.ShowsRegistrationForm,
                x => x.IsEmailValid,
                x => x.IsPasswordValid,
                (x, y, z) => !x && y && z);

            LoginUserCommand = ReactiveCommand.CreateFromObservable(LoginUser, canExecute, _mainScheduler);
        }

        private IObservable<Unit> LoginUser()
        {
            // One TapLogin event, tagged with where the screen was opened from, is tracked on
            // every execution before the repository is called.
            _analyticsService.TrackEvent(AnalyticsEvents.TapLogin(_openedFrom));

            return _usersRepository
				.LoginUser(new User(Email, Password))
                .DoOnError(e => { _userInteractionService.ShowErrorDialogAsync(Translations.toast_login_failed, e); })
                .CatchAndLogException();
        }

        private void InitResetPasswordCommand()
        {
			// Synchronous and without canExecute, so it is always enabled;
			// ShowsPasswordResetButton is a separate flag.
			ResetPasswordCommand = ReactiveCommand.Create(ResetPassword, scheduler: _mainScheduler);
        }

		private Unit ResetPassword()
		{
			_navigationService.NavigateToInternalBrowser(_appSettingsRepository.BrandingSettings.PasswordResetUrl);
			return Unit.Default;
		}

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitValidationProperties(disposables);
            InitOtherProperties(disposables);
            InitSuccessDialogTriggers(disposables);
        }

        private void InitValidationProperties(CompositeDisposable disposables)
        {
            InitIsEmailValidProperty(disposables);
            InitIsPasswordValidProperty(disposables);
            InitIsPasswordConfirmValidProperty(disposables);
        }

        private void InitIsEmailValidProperty(CompositeDisposable disposables)
        {
            // Only emptiness is checked, not format: "x" counts as valid.
            this.WhenAnyValue(x => x.Email)
                .Select(x => !string.IsNullOrEmpty(x))
                .ToPropertyEx(this, x => x.IsEmailValid, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitIsPasswordValidProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.Password)
                .Select(x => !string.IsNullOrEmpty(x))
                .ToPropertyEx(this, x => x.IsPasswordValid, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitIsPasswordConfirmValidProperty(CompositeDisposable disposables)
        {
            // string.Equals is ordinal and case-sensitive. Example: "abc" and "abc" give true; ""
            // and "" give false, because IsPasswordValid is false.
            this.WhenAnyValue(
                x => x.Password,
                x => x.PasswordConfirm,
                x => x.IsPasswordValid,
                (x, y, z) => string.Equals(x, y) && z)
                .ToPropertyEx(this, x => x.IsPasswordConfirmValid, initialValue: false)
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
            // WhenAnyValue follows this settings path, so the flag updates if the settings change
            // while subscribed.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsRegistrationEnabled)
                .ToPropertyEx(this, x => x.ShowsRegistrationButton, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitShowsPasswordResetButtonProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsPasswordResetEnabled)
                .ToPropertyEx(this, x => x.ShowsPasswordResetButton, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitShowsRegistrationFormProperty(CompositeDisposable disposables)
        {
            // Emits after each tap-command result, but only while the form is hidden and external
            // registration is off. Taps that register while the form is shown leave it visible.
            var showsRegistrationForm = this
                .WhenAnyObservable(x => x.HandleRegisterButtonTapCommand)
                .Where(_ => !ShowsRegistrationForm && !_appSettingsRepository.BrandingSettings.IsExternalRegistrationEnabled)
                .ToTrue();

            // Any value from whichever BackSignals observable the view has set hides the form;
            // nothing arrives until one is set.
            var hidesRegistrationForm = this
                .WhenAnyObservable(x => x.BackSignals)
                .ToFalse();

            Observable
                .Merge(showsRegistrationForm, hidesRegistrationForm)
                .ToPropertyEx(this, x => x.ShowsRegistrationForm, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // IsExecuting reports its current value on subscription, so CombineLatest emits at
            // once. The indicator stays true while either call runs.
            var isRegisteringUser = this.WhenAnyObservable(x => x._registerUserCommand.IsExecuting);
            var isLoggingInUser = this.WhenAnyObservable(x => x.LoginUserCommand.IsExecuting);

            Observable
                .CombineLatest(isRegisteringUser, isLoggingInUser, (x, y) => x || y)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitShowsErrorProperties(CompositeDisposable disposables)
        {
            // Each error flag is the negation of its validity flag. It is therefore true while its
            // field is empty, including the initial empty strings.
            this.WhenAnyValue(x => x.IsEmailValid)
                .Select(x => !x)
                .ToPropertyEx(this, x => x.ShowsEmailError, initialValue: false)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.IsPasswordValid)
                .Select(x => !x)
                .ToPropertyEx(this, x => x.ShowsPasswordError, initialValue: false)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.IsPasswordConfirmValid)
                .Select(x => !x)
                .ToPropertyEx(this, x => x.ShowsPasswordConfirmError, initialValue: false)
                .DisposeWith(disposables);
        }

        private void InitSuccessDialogTriggers(CompositeDisposable disposables)
        {
            // A command's observable emits the result of every execution. Registration started via
            // the tap command therefore arrives here through _registerUserCommand's own output.
            // The tap command itself is not merged, so revealing the form does not finish the
            // view.
            Observable
                .Merge(
                    this.WhenAnyObservable(x => x._registerUserCommand),
                    this.WhenAnyObservable(x => x.LoginUserCommand))
                .SubscribeSafe(_ => _finishViewSignalsSubject.OnNext(Unit.Default))
                .DisposeWith(disposables);
        }

        [Reactive] public string Email { get; set; }
        [Reactive] public string Password { get; set; }
        [Reactive] public string PasswordConfirm { get; set; }
        /// <summary>
        /// Set by the view; the getter is private, so only this class reads it.
        /// </summary>
        [Reactive] public IObservable<Unit> BackSignals { private get; set; }

        /// <summary>
        /// Plain getter without change notification, re-read from settings on each access.
        /// </summary>
        public bool ShowsBackButton => !_appSettingsRepository.BrandingSettings.IsLoginFirstEnabled;
        [ObservableAsProperty] public bool ShowsRegistrationButton { get; }
        [ObservableAsProperty] public bool ShowsPasswordResetButton { get; }

        [ObservableAsProperty] public bool ShowsRegistrationForm { get; }
        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty] public bool ShowsEmailError { get; }
        [ObservableAsProperty] public bool ShowsPasswordError { get; }
        [ObservableAsProperty] public bool ShowsPasswordConfirmError { get; }

        /// <summary>
        /// Kept private; these only feed canExecute and the other derived flags.
        /// </summary>
        [ObservableAsProperty] private bool IsEmailValid { get; }
        [ObservableAsProperty] private bool IsPasswordValid { get; }
        [ObservableAsProperty] private bool IsPasswordConfirmValid { get; }

        /// <summary>
        /// AsObservable hides the subject, so subscribers cannot push signals into it.
        /// </summary>
        public IObservable<Unit> FinishViewSignals => _finishViewSignalsSubject.AsObservable();
        public ReactiveCommand<Unit, Unit> HandleRegisterButtonTapCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> LoginUserCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ResetPasswordCommand { get; private set; }
    }
}

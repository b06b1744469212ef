/*
 * Backs an account screen with three commands: change e-mail, change password and log out. Each
 * command first shows a prompt or dialog through the user interaction service and calls the users
 * repository only when the user's answer allows it. Commands are built in the constructor. OnStart
 * then wires error handling and the busy flags to the disposables it receives, so those
 * subscriptions end when that set is disposed. Email tracks the repository's current address, and
 * each change section is shown only when its endpoint string is non-empty.
 */
using Splat;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Shared.ViewModels
{
    public sealed class AccountViewModel : ViewModelBase, IAccountViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        private readonly IUsersRepository _usersRepository;

        public AccountViewModel(
            INavigationService? navigationService = default,
            IUserInteractionService? userInteractionService = default,
            IAppSettingsRepository? appSettingsRepository = default,
            IPMXEndpointsRepository? tordeniaEndpointsRepository = default,
            IUsersRepository? usersRepository = default,
            IScheduler? bindingScheduler = default) : base(bindingScheduler)
        {
            // Each dependency falls back to Splat's locator only when the matching argument is
            // null, so a passed instance always takes precedence.
            _navigationService = navigationService ?? Splat.Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Splat.Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Splat.Locator.Current.GetService<IAppSettingsRepository>();
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository ?? Splat.Locator.Current.GetService<IPMXEndpointsRepository>();
            _usersRepository = usersRepository ?? Splat.Locator.Current.GetService<IUsersRepository>();

            // Commands are assigned before Initialize runs; OnStart reads the ThrownExceptions and
            // IsExecuting of all three, so they must already exist.
            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            // With CreateFromObservable, each execution subscribes to a fresh observable from the
            // method. IsExecuting stays true until that observable ends, and its errors surface on
            // ThrownExceptions.
            ChangeEmailCommand = ReactiveCommand.CreateFromObservable(PromptChangeEmail);
            ChangePasswordCommand = ReactiveCommand.CreateFromObservable(PromptChangePassword);
            LogoutUserCommand = ReactiveCommand.CreateFromObservable(LogoutUser);
        }

        private IObservable<Unit> PromptChangeEmail()
        {
            // The prompt has a single input field, so the entered text arrives as Texts[0] and is
            // used as the current password.
            var promptTask = _userInteractionService.ShowAsPromptAsync(new UserInfoBuilder()
                .WithMessage(Translations.prompt_change_email_message)
                .WithInputField(new(null, Translations.prompt_change_email_input_hint_current_password))
                .WithCancelButton(Translations.cancel)
                .WithDefaultButton(Translations.prompt_change_email_button_confirm)
                .Build());
            // ToObservable turns the prompt task into a one-value observable, and SelectMany
            // chains the repository call onto the user's answer.
            return promptTask.ToObservable().SelectMany(ChangeEmailIfConfirmed);
        }

        private IObservable<Unit> ChangeEmailIfConfirmed(DialogPromptResult promptResult)
        {
            // A ButtonIndex of -1 skips the change; any other index proceeds.
            if (promptResult.ButtonIndex != -1)
            {
                // Sends the currently shown Email together with the typed password. The success
                // snackbar is started for each value the repository emits and is not awaited.
                return _usersRepository
                    .ChangeUserEmail(Email, promptResult.Texts[0])
                    .Do(_ => _userInteractionService.ShowAsSnackbarAsync(new UserInfoBuilder().WithMessage(Translations.toast_changed_successfully).Build()));
            }
            // Returns Observables.Unit instead of calling the repository, so nothing is changed.
            return Observables.Unit;
        }

        private IObservable<Unit> PromptChangePassword()
        {
            // The field order fixes the Texts indices: 0 is the new password, 1 the confirmation,
            // 2 the current password.
            var promptTask = _userInteractionService.ShowAsPromptAsync(new UserInfoBuilder()
                .WithMessage(Translations.prompt_change_password_message)
                .WithInputField(new(null, Translations.prompt_change_password_input_hint_new_password))
                .WithInputField(new(null, Translations.prompt_change_password_input_hint_confirm_password))
                .WithInputField(new(null, Translations.prompt_change_password_input_hint_current_password))
                .WithCancelButton(Translations.cancel)
                .WithDefaultButton(Translations.prompt_change_password_button_confirm)
                .Build());
            return promptTask.ToObservable().SelectMany(ChangePasswordIfConfirmed);
        }

        private IObservable<Unit> ChangePasswordIfConfirmed(DialogPromptResult promptResult)
        {
            if (promptResult.ButtonIndex != -1)
            {
                // Passes the texts in field order (new, confirm, current), so reordering the
                // WithInputField calls would send the wrong values.
                return _usersRepository
                    .ChangeUserPassword(promptResult.Texts[0], promptResult.Texts[1], promptResult.Texts[2])
                    .Do(_ => _userInteractionService.ShowAsSnackbarAsync(new UserInfoBuilder().WithMessage(Translations.toast_changed_successfully).Build()));
            }
            return Observables.Unit;
        }

        private IObservable<Unit> LogoutUser()
        {
            var userInteractionObservable = _userInteractionService
                .ShowAsDialogAsync(new UserInfoBuilder()
                    .WithTitle(Translations.alert_dialog_deleting_edition_after_logout_title)
                    .WithMessage(Translations.alert_dialog_deleting_edition_after_logout_message)
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.ok)
                    .Build())
                .ToObservable();
            // Only a dialog result of 0 continues; any other value produces nothing, so there is
            // no logout and no navigation. On 0, logout runs first and navigation back to the
            // kiosk follows. An error in either step shows the logout-failed dialog before
            // CatchAndLogException handles it.
            return userInteractionObservable
                .Where(x => x == 0)
                .SelectMany(_ => _usersRepository.LogoutUser())
                .SelectMany(_ => _navigationService.NavigateBackToKioskAsync().ToObservable())
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.toast_error_logout_failed, e))
                .CatchAndLogException();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // The exceptions of all three commands are merged into one stream, logged, and shown
            // in a single generic error dialog.
            Observable
                .Merge(
                    ChangeEmailCommand.ThrownExceptions,
                    ChangePasswordCommand.ThrownExceptions,
                    LogoutUserCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitEmailProperty(disposables);
            InitIsChangingPasswordProperty(disposables);
            InitIsChangingEmailProperty(disposables);
            InitIsLoggingOutUserProperty(disposables);
            InitShowsPasswordChangeSectionProperty(disposables);
        }

        private void InitEmailProperty(CompositeDisposable disposables)
        {
            // Every emitted address overwrites Email. The null-forgiving operator lets a null
            // value through to the property.
            _usersRepository
                .GetCurrentEmail()
                .SubscribeSafe(x => Email = x!)
                .DisposeWith(disposables);
        }
        
        private void InitIsChangingPasswordProperty(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows IsExecuting of whatever command the property holds, so the
            // flag stays correct even if the command instance is replaced.
            this
                .WhenAnyObservable(x => x.ChangePasswordCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsChangingPassword)
                .DisposeWith(disposables);
        }

        private void InitIsChangingEmailProperty(CompositeDisposable disposables)
        {
            this
                .WhenAnyObservable(x => x.ChangeEmailCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsChangingEmail)
                .DisposeWith(disposables);
        }

        private void InitIsLoggingOutUserProperty(CompositeDisposable disposables)
        {
            this
                .WhenAnyObservable(x => x.LogoutUserCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsLoggingOutUser)
                .DisposeWith(disposables);
        }

        private void InitShowsPasswordChangeSectionProperty(CompositeDisposable disposables)
        {
            // True only when password reset is enabled and the change-password endpoint is
            // non-empty; for example, enabled with an empty endpoint gives false. The endpoint is
            // read only when the setting emits, so a change to the endpoint alone is not picked
            // up.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsPasswordResetEnabled)
                .Select(x => x && !string.IsNullOrEmpty(_tordeniaEndpointsRepository.AccountChangePassword))
                .ToPropertyEx(this, x => x.ShowsChangePasswordSection)
                .DisposeWith(disposables);
        }
        
        /// <summary>
        /// These Fody-generated getters are backed by the ToPropertyEx calls and read false until
        /// OnStart has subscribed.
        /// </summary>
        public bool IsChangingEmail { [ObservableAsProperty] get; }

        public bool IsChangingPassword { [ObservableAsProperty] get; }

        public bool IsLoggingOutUser { [ObservableAsProperty] get; }

        public bool ShowsChangePasswordSection { [ObservableAsProperty] get; }
        
        /// <summary>
        /// Evaluated on every read and raises no change notification.
        /// </summary>
        public bool ShowsChangeEmailSection => !string.IsNullOrEmpty(_tordeniaEndpointsRepository.AccountChangeEmail);

        /// <summary>
        /// The [Reactive] weaving raises property-change notifications whenever Email is set.
        /// </summary>
        [Reactive]
        public string Email { get; set; }

        public ReactiveCommand<Unit, Unit> ChangeEmailCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangePasswordCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> LogoutUserCommand { get; private set; }
    }
}

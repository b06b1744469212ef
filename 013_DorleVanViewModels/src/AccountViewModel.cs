/*
 * Backs an account screen with three commands, for changing email, changing password and logging
 * out. Each command opens a dialog through the user interaction service and calls the users
 * repository only after the user confirms. The constructor creates the commands, and each
 * dependency comes from its argument or, when that is null, from the Splat locator. OnStart ties
 * its subscriptions to the passed CompositeDisposable: one error dialog for every command failure,
 * the current email, and a busy flag that mirrors each command's IsExecuting.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Localization;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class AccountViewModel : ViewModelBase, IAccountViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        private readonly IUsersRepository _usersRepository;

        [Reactive] public string Email { get; set; }

        public AccountViewModel(
            INavigationService navigationService = null,
            IUserInteractionService userInteractionService = null,
            IPMXEndpointsRepository tordeniaEndpointsRepository = null,
            IUsersRepository usersRepository = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Splat's GetService returns null when nothing is registered. A missing registration
            // therefore only shows up when the field is first used.
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository ?? Locator.Current.GetService<IPMXEndpointsRepository>();
            _usersRepository = usersRepository ?? Locator.Current.GetService<IUsersRepository>();
            // The commands must exist before OnStart runs, because its handlers read
            // ThrownExceptions and IsExecuting from these properties.
            InitCommands();
            Initialize();
        }

        #region Commands

        private void InitCommands()
        {
            ChangeEmailCommand = ReactiveCommand.CreateFromObservable(PromptChangeEmail);
            ChangePasswordCommand = ReactiveCommand.CreateFromObservable(PromptChangePassword);
            LogoutUserCommand = ReactiveCommand.CreateFromObservable(LogoutUser);
        }

        private IObservable<Unit> PromptChangeEmail()
        {
            // The prompt has one input field, hinted as the current password. The task result goes
            // into ChangeEmailIfConfirmed through SelectMany, so the command finishes only when
            // that inner observable does.
            return _userInteractionService.ShowAsPromptAsync(
                new UserInfoBuilder()
                    .WithMessage(Translations.prompt_change_email_message)
                    .WithInputField(new DialogInputFieldConfig(
                        null,
                        Translations.prompt_change_email_input_hint_current_password,
                        true))
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.prompt_change_email_button_confirm)
                    .Build()).ToObservable().SelectMany(ChangeEmailIfConfirmed);
        }

        private IObservable<Unit> ChangeEmailIfConfirmed(
            DialogPromptResult promptResult)
        {
            // A ButtonIndex of -1 is handled as cancel: the repository is not called and
            // Observables.Unit is returned instead.
            if (promptResult.ButtonIndex == -1) return Observables.Unit;
            // Passes the Email property as it stands, together with Texts[0], which comes from the
            // single prompt field (the current password).
            return _usersRepository.ChangeUserEmail(Email, promptResult.Texts[0]).Do(
                _ =>
                {
                    // The snackbar task is started but not awaited, and it runs for each value the
                    // repository emits.
                    _userInteractionService.ShowAsSnackbarAsync(new UserInfoBuilder()
                        .WithMessage(Translations.toast_changed_successfully).Build());
                });
        }

        private IObservable<Unit> PromptChangePassword()
        {
            return _userInteractionService.ShowAsPromptAsync(
                new UserInfoBuilder()
                    .WithMessage(Translations.prompt_change_password_message)
                    .WithInputField(new DialogInputFieldConfig(
                        null,
                        Translations.prompt_change_password_input_hint_new_password,
                        true))
                    .WithInputField(new DialogInputFieldConfig(
                        null,
                        Translations.prompt_change_password_input_hint_confirm_password,
                        true))
                    .WithInputField(new DialogInputFieldConfig(
                        null,
                        Translations.prompt_change_password_input_hint_current_password,
                        true))
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.prompt_change_password_button_confirm)
                    .Build()).ToObservable().SelectMany(ChangePasswordIfConfirmed);
        }

        private IObservable<Unit> ChangePasswordIfConfirmed(
            DialogPromptResult promptResult)
        {
            // Same cancel convention as the email prompt: on -1, nothing is sent to the
            // repository.
            if (promptResult.ButtonIndex == -1) return Observables.Unit;
            // Texts follow the order in which the fields were added: 0 is new, 1 is confirm, 2 is
            // current. The three values are passed unchecked, so matching new against confirm is
            // left to the repository.
            return _usersRepository.ChangeUserPassword(
                promptResult.Texts[0], promptResult.Texts[1], promptResult.Texts[2]).Do(
                _ =>
                {
                    _userInteractionService.ShowAsSnackbarAsync(new UserInfoBuilder()
                        .WithMessage(Translations.toast_changed_successfully).Build());
                });
        }

        private IObservable<Unit> LogoutUser()
        {
            // The dialog task yields a button index, and only index 0 lets the chain continue. Any
            // other index ends the sequence empty: no logout and no navigation. After a logout the
            // app navigates back to the kiosk. A failure at any step first shows the logout-failed
            // dialog, then goes through CatchAndLogException.
            return _userInteractionService.ShowAsDialogAsync(
                    new UserInfoBuilder()
                        .WithTitle(Translations.alert_dialog_deleting_edition_after_logout_title)
                        .WithMessage(Translations.alert_dialog_deleting_edition_after_logout_message)
                        .WithCancelButton(Translations.cancel)
                        .WithDefaultButton(Translations.ok)
                        .Build()).ToObservable()
                .Where(x => x == 0)
                .SelectMany(_ => _usersRepository.LogoutUser())
                .SelectMany(_ => _navigationService.NavigateBackToKioskAsync().ToObservable())
                .DoOnError(e =>
                    _userInteractionService.ShowErrorDialogAsync(Translations.toast_error_logout_failed, e))
                .CatchAndLogException();
        }

        #endregion

        #region Properties

        [ObservableAsProperty] public bool IsChangingEmail { get; }
        [ObservableAsProperty] public bool IsChangingPassword { get; }
        [ObservableAsProperty] public bool IsLoggingOutUser { get; }

        /// <summary>
        /// Evaluated on every read, with no change notification. The section is visible only while
        /// the endpoints repository exposes a non-null AccountChangeEmail.
        /// </summary>
        public bool ShowsChangeEmailSection => _tordeniaEndpointsRepository.AccountChangeEmail != null;

        public bool ShowsChangePasswordSection => _tordeniaEndpointsRepository.AccountChangePassword != null;

        public ReactiveCommand<Unit, Unit> ChangeEmailCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ChangePasswordCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> LogoutUserCommand { get; private set; }

        #endregion

        #region Lifecycle

        protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
        }

        private void InitCommandErrorHandling(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Merges the failures of all three commands into one stream. Each exception is logged,
            // then shown with the default error text.
            ChangeEmailCommand.ThrownExceptions.Merge(ChangePasswordCommand.ThrownExceptions)
                .Merge(LogoutUserCommand.ThrownExceptions)
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitEmailProperty(disposables);
            InitIsChangingPasswordProperty(disposables);
            InitIsChangingEmailProperty(disposables);
            InitIsLoggingOutUserProperty(disposables);
        }

        private void InitEmailProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Every value the repository emits overwrites Email. Because of [Reactive], each write
            // raises a property change for bindings.
            _usersRepository.GetCurrentEmail()
                .SubscribeSafe(x => Email = x)
                .DisposeWith(disposables);
        }

        private void InitIsChangingPasswordProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // WhenAnyObservable follows ChangePasswordCommand even if the property is reassigned.
            // ToPropertyEx supplies the value for the IsChangingPassword getter. When the
            // disposables are disposed, the flag stops updating.
            this.WhenAnyObservable(x => x.ChangePasswordCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsChangingPassword)
                .DisposeWith(disposables);
        }

        private void InitIsChangingEmailProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Same pattern as the password flag, driving IsChangingEmail from
            // ChangeEmailCommand.IsExecuting.
            this.WhenAnyObservable(x => x.ChangeEmailCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsChangingEmail)
                .DisposeWith(disposables);
        }

        private void InitIsLoggingOutUserProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Same pattern again, driving IsLoggingOutUser, which stays true for the whole
            // confirm, logout and navigate chain.
            this.WhenAnyObservable(x => x.LogoutUserCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsLoggingOutUser)
                .DisposeWith(disposables);
        }

        #endregion
    }
}

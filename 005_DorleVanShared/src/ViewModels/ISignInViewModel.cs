/*
 * Sign-in and registration form contract. Email, Password and PasswordConfirm are read-write for
 * two-way binding. The Shows flags drive control visibility and per-field error states. The view
 * pushes back presses in through the setter-only BackSignals and watches FinishViewSignals to know
 * when to close. Login, register and password reset each run through their own command.
 */
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface ISignInViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        string Email { get; set; }
        string Password { get; set; }
        string PasswordConfirm { get; set; }

        bool ShowsProgressIndicator { get; }
        bool ShowsBackButton { get; }
        bool ShowsRegistrationButton { get; }
        bool ShowsPasswordResetButton { get; }
        bool ShowsRegistrationForm { get; }
        bool ShowsEmailError { get; }
        bool ShowsPasswordError { get; }
        bool ShowsPasswordConfirmError { get; }

        IObservable<Unit> BackSignals { set; }
        IObservable<Unit> FinishViewSignals { get; }

        ReactiveCommand<Unit, Unit> HandleRegisterButtonTapCommand { get; }
        ReactiveCommand<Unit, Unit> LoginUserCommand { get; }
        ReactiveCommand<Unit, Unit> ResetPasswordCommand { get; }
    }
}

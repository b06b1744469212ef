/*
 * Contract for sign-in and registration: Email, Password and PasswordConfirm are settable fields,
 * three commands cover login, the register tap and password reset, and a separate error flag for
 * each field controls its error display.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ISignInViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        ReactiveCommand<Unit, Unit> HandleRegisterButtonTapCommand { get; }
        ReactiveCommand<Unit, Unit> LoginUserCommand { get; }
        ReactiveCommand<Unit, Unit> ResetPasswordCommand { get; }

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

        /// <summary>
        /// Set-only: the view hands in its back presses, while FinishViewSignals is the outgoing
        /// stream.
        /// </summary>
        IObservable<Unit> BackSignals { set; }
        IObservable<Unit> FinishViewSignals { get; }
    }
}

/*
 * Account view model contract with visibility flags for the email and password sections, busy
 * flags for changing email, password and logging out, an editable email and commands for those
 * actions.
 */
using System;
using System.Reactive;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IAccountViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        bool ShowsChangeEmailSection { get; }
        bool ShowsChangePasswordSection { get; }
        bool IsChangingEmail { get; }
        bool IsChangingPassword { get; }
        bool IsLoggingOutUser { get; }

        string Email { get; set; }

        ReactiveCommand<Unit, Unit> ChangeEmailCommand { get; }
        ReactiveCommand<Unit, Unit> ChangePasswordCommand { get; }
        ReactiveCommand<Unit, Unit> LogoutUserCommand { get; }
    }
}

/*
 * Account screen view model contract: visibility and busy flags for email change, password change
 * and logout, an editable Email, and one command for each action.
 */
using System;
using ReactiveUI;

namespace DorleVan.Shared.ViewModels
{
    public interface IAccountViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        bool ShowsChangeEmailSection { get; }

        bool ShowsChangePasswordSection { get; }

        bool IsChangingEmail { get; }

        bool IsChangingPassword { get; }

        bool IsLoggingOutUser { get; }

        string? Email { get; set; }

        /// <summary>
        /// Each of the three commands takes Unit and returns Unit.
        /// </summary>
        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangeEmailCommand { get; }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangePasswordCommand { get; }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LogoutUserCommand { get; }
    }
}

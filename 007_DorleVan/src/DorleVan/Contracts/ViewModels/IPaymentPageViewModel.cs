/*
 * Contract for a payment page with an image URL and up to three buttons that lead to purchase,
 * voucher or sign-in views. Each button's visibility comes from one tuple of flags.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IPaymentPageViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        ReactiveCommandBase<Unit, IDisposable> NavigateToPurchaseViewCommand { get; }
        ReactiveCommandBase<Unit, IDisposable> NavigateToVoucherViewCommand { get; }
        ReactiveCommandBase<Unit, IDisposable> NavigateToSignInViewCommand { get; }

        string ImageUrl { get; }
        (bool showPurchaseButton, bool showVoucherButton, bool showSignInButton) ButtonVisibilities { get; }
        /// <summary>
        /// Nullable: null is a third state beside true and false, and the view must handle it.
        /// </summary>
        bool? IsImageTopAligned { get; }
    }
}

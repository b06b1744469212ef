/*
 * Article payment view model contract: the article, its text zoom, three button visibilities as a
 * named tuple, and commands for the purchase, voucher and sign-in views, each producing an
 * IDisposable.
 */
using System;
using ReactiveUI;
using DorleVan.Shared.Models.Articles;

namespace DorleVan.Shared.ViewModels
{
    public interface IArticlePaymentViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        Article Article { get; }

        int TextZoom { get; }

        (bool purchaseButton, bool signInButton, bool voucherButton) ButtonVisibilities { get; }

        ReactiveCommand<System.Reactive.Unit,IDisposable> NavigateToPurchaseViewCommand { get; }

        ReactiveCommand<System.Reactive.Unit,IDisposable> NavigateToVoucherViewCommand { get; }

        ReactiveCommand<System.Reactive.Unit,IDisposable> NavigateToSignInViewCommand { get; }
    }
}

/*
 * Backs an article's payment view: the article, a text zoom, a tuple of three button visibilities,
 * and commands that navigate to purchase, voucher and sign-in, each returning an IDisposable.
 */
using System;
using System.Reactive;

using DorleVan.Models.Articles;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IArticlePaymentViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        Article Article { get; }

        int TextZoom { get; }

        (bool, bool, bool) ButtonVisibilities { get; }


        ReactiveCommand<Unit, IDisposable> NavigateToPurchaseViewCommand { get; }

        ReactiveCommand<Unit, IDisposable> NavigateToVoucherViewCommand { get; }

        ReactiveCommand<Unit, IDisposable> NavigateToSignInViewCommand { get; }
    }
}

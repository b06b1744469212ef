/*
 * Voucher contract. The view sets the code through a setter-only property, and
 * RedeemVoucherCommand yields VoucherDetails, which is also exposed as a property. Both commands
 * are typed as ReactiveCommandBase.
 */
using DorleVan.Shared.Models.Voucher;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface IVoucherViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        bool ShowsProgressIndicator { get; }

        VoucherDetails VoucherDetails { get; }

        string VoucherCode { set; }

        ReactiveCommandBase<Unit, VoucherDetails> RedeemVoucherCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToReaderCommand { get; }
    }
}

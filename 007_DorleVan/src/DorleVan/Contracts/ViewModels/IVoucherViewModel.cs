/*
 * Contract for voucher redemption: RedeemVoucherCommand yields VoucherDetails, and a separate
 * command navigates to the reader.
 */
using System;
using DorleVan.Models.Voucher;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IVoucherViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        ReactiveCommandBase<System.Reactive.Unit, VoucherDetails> RedeemVoucherCommand { get; }
        ReactiveCommandBase<System.Reactive.Unit, System.IDisposable> NavigateToReaderCommand { get; }
        bool ShowsProgressIndicator { get; }
        /// <summary>
        /// Write-only: the view sets the code, and nothing can read it back through this contract.
        /// </summary>
        string VoucherCode { set; }
    }
}

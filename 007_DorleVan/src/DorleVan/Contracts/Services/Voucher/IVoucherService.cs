/*
 * Redeems a voucher code and also publishes VoucherDetails through a shared signal stream.
 */
using System;

using DorleVan.Models.Voucher;

namespace DorleVan.Contracts.Services.Voucher
{
    public interface IVoucherService
    {
        IObservable<VoucherDetails> RedeemVoucher(string voucherCode);


        IObservable<VoucherDetails> RedeemedVoucherSignals { get; }
    }
}

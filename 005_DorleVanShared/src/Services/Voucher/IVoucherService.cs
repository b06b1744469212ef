/*
 * Redeems a voucher code string to observable VoucherDetails and publishes redeemed voucher
 * details as signals.
 */
using System;
using DorleVan.Shared.Models.Voucher;

namespace DorleVan.Shared.Services.Voucher
{
    public interface IVoucherService
    {
        IObservable<VoucherDetails> RedeemVoucher(string voucherCode);

        IObservable<VoucherDetails> RedeemedVoucherSignals { get; }
    }
}

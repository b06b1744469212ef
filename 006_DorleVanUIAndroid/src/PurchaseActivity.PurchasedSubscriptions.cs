using Android.Views;
using Android.Widget;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android
{
    public partial class PurchaseActivity
    {
        /// <summary>
        /// Adds a row with the subscription's title and end date to the store table (a subscription
        /// with an IapProductId) or to the voucher table.
        /// </summary>
        void AddPurchasedSubscriptionButton(PurchasedSubscription subscription, bool isLast)
        {
            var row = new TextView(this)
            {
                Text = $"{subscription.Title}\n{Translations.expires_to} {subscription.DateToAsString}"
            };
            row.SetTextColor(ColorsDictionary.KioskText);
            SetMarginToRow(row, isLast);

            var table = subscription.IapProductId != null ? _purchasedStoreSubscriptionsLayout : _purchasedVoucherSubscriptionsLayout;
            table.AddView(row);
        }
    }
}

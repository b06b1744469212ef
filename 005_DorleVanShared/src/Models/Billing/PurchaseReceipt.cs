/*
 * Holds an immutable store receipt made of signed data plus an optional signature, product id,
 * transaction id and restore flag. Its JsonProperty attributes set the snake_case keys it is
 * written under.
 */
using Newtonsoft.Json;
using Plugin.InAppBilling;
using DorleVan.Shared.Models.Subscriptions;

namespace DorleVan.Shared.Models.Billing
{
    public class PurchaseReceipt
    {
        /// <summary>
        /// Only signedData is required; the other strings default to null, and isRestore defaults
        /// to false.
        /// </summary>
        public PurchaseReceipt(
            string signedData,
            string signature = null,
            string productId = null,
            string transactionId = null,
            bool isRestore = false)
        {
            SignedData = signedData;
            Signature = signature;
            ProductId = productId;
            TransactionId = transactionId;
            IsRestore = isRestore;
        }

        [JsonProperty("signed_data")]
        public string SignedData { get; }

        [JsonProperty("signature")]
        public string Signature { get; }

        [JsonProperty("product_id")]
        public string ProductId { get; }

        [JsonProperty("transaction_id")]
        public string TransactionId { get; }

        [JsonProperty("restore")]
        public bool IsRestore { get; }
    }
}

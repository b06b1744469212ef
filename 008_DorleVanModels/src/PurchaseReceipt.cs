/*
 * Immutable carriers for a store purchase: PurchaseReceipt holds the signed data, signature,
 * product and transaction ids and a restore flag, and PurchaseReceiptContainer wraps it under a
 * receipt key for JSON serialization.
 */
#nullable enable
using Newtonsoft.Json;

namespace DorleVan.Models
{
    public class PurchaseReceipt
    {
        public PurchaseReceipt(string signedData, string signature, string productId, string transactionId, bool isRestore)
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

    /// <summary>
    /// Serializes as an object whose only property is receipt, with the receipt's snake_case fields
    /// nested beneath it.
    /// </summary>
    public sealed class PurchaseReceiptContainer
    {
        public PurchaseReceiptContainer(PurchaseReceipt receipt)
        {
            Receipt = receipt;
        }

        [JsonProperty("receipt")]
        public PurchaseReceipt Receipt { get; }
    }
}

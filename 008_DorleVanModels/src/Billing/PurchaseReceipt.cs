using Newtonsoft.Json;
using System.Linq;

namespace DorleVan.Models.Billing
{
    /// <summary>
    /// Immutable receipt serialized to the validation endpoint; the snake_case names set by
    /// JsonProperty are the wire contract, so renaming a property does not change the JSON.
    /// </summary>
    public class PurchaseReceipt
    {
        /// <summary>
        /// Creates a new [PurchaseReceipt] instance.
        /// </summary>
        /// <param name="signedData">The signed data for the transaction.</param>
        /// <param name="signature">The signature for the data signed with the private key of DorleVan (Android only, null on iOS).</param>
        /// <param name="productId">The product ID that was procured (i.e. com.dorlevan.network.subscriptions.*).</param>
        /// <param name="transactionId">The reference ID for the transaction (Android Order ID or iOS original transaction ID).</param>
        public PurchaseReceipt(string signedData, string signature = null, string productId = null, string transactionId = null, bool isRestore = false)
        {
            // Stored as given with no null or format check, so an empty or null value is sent to
            // the server unchanged.
            SignedData = signedData;
            // Null by default; Newtonsoft.Json still writes null values as explicit nulls unless
            // serializer settings ignore them.
            Signature = signature;
            ProductId = productId;
            TransactionId = transactionId;
            // Defaults to false, so callers outside the restore flow need not pass it.
            IsRestore = isRestore;
        }

        /// <summary>
        /// A base-64 encoded string with the signed data of the transaction.
        /// </summary>
        [JsonProperty("signed_data")]
        public string SignedData { get; }

        /// <summary>
        /// A base-64 encoded string with the signature of the signed data (null on iOS).
        /// </summary>
        [JsonProperty("signature")]
        public string Signature { get; }

        /// <summary>
        /// The ID of the product this receipt is for (com.dorlevan.*).
        /// On iOS this is detected automatically during validation, hence our client can send null here.
        /// </summary>
        [JsonProperty("product_id")]
        public string ProductId { get; }

        /// <summary>
        /// Platform-specific transaction identifier (Android: Order ID, iOS: original transaction identifier).
        /// On iOS this is detected automatically during validation, hence our client can send null here.
        /// </summary>
        [JsonProperty("transaction_id")]
        public string TransactionId { get; }


        /// <summary>
        /// Whether the receipt was read from the restore purchases process.
        /// </summary>
        [JsonProperty("restore")]
        public bool IsRestore { get; }
    }

    /// <summary>
    /// Container for receipts. 
    /// This class is used to serialize requests in the shape the API expects.
    /// </summary>
    public sealed class PurchaseReceiptContainer
    {
        /// <summary>
        /// Creates a new [PurchaseReceiptContainer] instance.
        /// </summary>
        /// <param name="receipt">The receipt to be contained.</param>
        public PurchaseReceiptContainer(PurchaseReceipt receipt)
        {
            // A null receipt is kept and serialized as "receipt": null.
            Receipt = receipt;
        }

        /// <summary>
        /// Receipt of the subscription.
        /// </summary>
        [JsonProperty("receipt")]
        public PurchaseReceipt Receipt { get; }
    }
}

/*
 * Carries the details of one in-app purchase: its type, reference id, product id, an optional
 * authorize URL and a single-purchase flag. ToJson and FromJson turn it into one JSON string and
 * back with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Billing
{
    /// <summary>
    /// All properties of class must be defined for `Newtonsoft.Json` to convert object to/from proper JSON data format.
    /// </summary>
    public sealed class PurchaseMetaData
    {
        /// <summary>
        /// FromJson builds the object through this constructor, then fills each public setter by
        /// property name.
        /// </summary>
        public PurchaseMetaData()
        {
        }

        public PurchaseMetaData(PurchaseType purchaseType, long referenceId, string productId, string authorizeUrl = null, bool isSinglePurchaseRequired = false)
        {
            PurchaseType = purchaseType;
            ReferenceId = referenceId;
            ProductId = productId;
            AuthorizeUrl = authorizeUrl;
            IsSinglePurchaseRequired = isSinglePurchaseRequired;
        }

        /// <summary>
        /// Only the type and reference id are shown, so the product id and URL stay out of log
        /// text.
        /// </summary>
        public override string ToString() => $"[{nameof(PurchaseMetaData)}: {nameof(PurchaseType)}={PurchaseType}, {nameof(ReferenceId)}={ReferenceId}]";

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static PurchaseMetaData FromJson(string json) => JsonConvert.DeserializeObject<PurchaseMetaData>(json);

        public PurchaseType PurchaseType { get; set; }

        public bool IsSinglePurchaseRequired { get; set; }

        public long ReferenceId { get; set; }

        public string ProductId { get; set; }

        public string AuthorizeUrl { get; set; }
    }
}

using Newtonsoft.Json;

namespace DorleVan.Models.Billing
{
    /// <summary>
    /// No JsonProperty names are set, so the JSON keys are the property names. Renaming a property
    /// stops older JSON strings from filling it.
    /// </summary>
    public sealed class PurchaseMetaData
    {
        /// <summary>
        /// FromJson needs this constructor to create the instance.
        /// </summary>
        public PurchaseMetaData()
        {
        }

        public PurchaseMetaData(
            PurchaseType purchaseType,
            long referenceId,
            string productId,
            string authorizeUrl = null,
            bool isSinglePurchaseRequired = false)
        {
            PurchaseType = purchaseType;
            ReferenceId = referenceId;
            ProductId = productId;
            AuthorizeUrl = authorizeUrl;
            IsSinglePurchaseRequired = isSinglePurchaseRequired;
        }

        public override string ToString()
        {
            // Only the type and reference id are shown; the product id and authorize URL are left
            // out.
            return $"[{nameof (PurchaseMetaData)}: {nameof (PurchaseType)}={PurchaseType}, {nameof (ReferenceId)}={ReferenceId}]";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        
        public static PurchaseMetaData FromJson(string json)
        {
            // Json.NET throws on malformed JSON and returns null for the literal "null".
            return JsonConvert.DeserializeObject<PurchaseMetaData>(json);
        }

        #region Properties

        public PurchaseType PurchaseType { set; get; }

        /// <summary>
        /// Determines whether there should be a check if the article's subscription matches.
        /// </summary>
        /// <value><c>true</c> if it check id single purchase required; otherwise, <c>false</c>.</value>
        public bool IsSinglePurchaseRequired { set; get; }

        /// <summary>
        /// The related reference id. e.g. article id or profile id.
        /// </summary>
        /// <value>The reference identifier.</value>
        public long ReferenceId { set; get; }

        public string ProductId { set; get; }

        public string AuthorizeUrl { set; get; }
        #endregion
    }
}

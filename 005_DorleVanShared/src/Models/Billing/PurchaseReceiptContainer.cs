/*
 * Wraps one receipt so that it serializes nested under a "receipt" key, as in {"receipt":
 * {"signed_data": ...}}.
 */
using DorleVan.Shared.Models.Billing;
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Billing
{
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

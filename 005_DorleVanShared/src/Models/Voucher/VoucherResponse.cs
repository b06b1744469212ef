/*
 * Holds a voucher's type and its edition cover as read from JSON. The "type" string goes through a
 * write-only private property that maps it to VoucherType, and the "edition" object fills Cover.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Voucher
{
    public sealed class VoucherResponse
    {
        public VoucherResponse(VoucherType type = VoucherType.Unknown, Covers.Cover cover = null)
        {
            Type = type;
            Cover = cover;
        }

        public override string ToString() =>
            string.Format($"[{nameof(VoucherResponse)}: {nameof(Type)}={Type}, {nameof(Cover)}={Cover}]");

        [JsonProperty("type")]
        private string Type_
        {
            set
            {
                // Matching is exact and case-sensitive, so "Edition", null or any other string
                // gives Unknown.
                switch (value)
                {
                    case "edition":
                        this.Type = VoucherType.Edition;
                        break;
                    case "subscription":
                        this.Type = VoucherType.Subscription;
                        break;
                    default:
                        this.Type = VoucherType.Unknown;
                        break;
                }
            }
        }

        /// <summary>
        /// Kept out of JSON; values arrive through Type_.
        /// </summary>
        [JsonIgnore]
        public VoucherType Type { get; private set; }

        [JsonProperty("edition")]
        public Covers.Cover Cover { get; private set; }
    }
}

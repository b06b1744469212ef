/*
 * Carries one voucher code, serialized under the JSON key "code".
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Voucher
{
    public sealed class VoucherCode
    {
        public VoucherCode(string code) =>
            Code = code;

        [JsonProperty("code")]
        public string Code { get; }
    }
}

/*
 * JSON link object whose only field, href, holds the target address.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models
{
    public class JsonHalLink
    {
        public JsonHalLink() { }

        public JsonHalLink(string href) => Href = href;

        [JsonProperty("href")]
        public string Href { get; set; }
    }
}

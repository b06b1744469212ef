using Newtonsoft.Json;

namespace DorleVan.Models
{
    /// <summary>
    /// Holds the "href" member of a HAL link object.
    /// </summary>
    public class JsonHalLink
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}

/*
 * Holds the HAL link read from the "db" JSON key and exposes its Href as the edition JSON URL.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Editions
{
    public class EditionAuthorizeLinks
    {
        [JsonProperty("db")]
        JsonHalLink _editionJsonLink;

        public string EditionJsonUrl => _editionJsonLink.Href;

        public EditionAuthorizeLinks()
        {
        }

        public EditionAuthorizeLinks(JsonHalLink editionJsonLink)
        {
            _editionJsonLink = editionJsonLink;
        }
    }
}

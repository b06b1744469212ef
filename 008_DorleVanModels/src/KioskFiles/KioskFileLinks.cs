/*
 * Holds the authorization_url link from a file's _links and yields its href, or an empty string.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.KioskFiles {
    
    public class KioskFileLinks {

        [JsonProperty("authorization_url")]
        private JsonHalLink _authorizationLink;

        public string AuthorizationUrl => _authorizationLink?.Href ?? "";

        public KioskFileLinks() { }
    }

}

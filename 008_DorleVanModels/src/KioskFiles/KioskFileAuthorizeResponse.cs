/*
 * Reads the download address from a file authorization response, whose JSON nests it at
 * _links.location.href. Newtonsoft fills both private fields through their JsonProperty names, and
 * each DownloadUrl reads one level further down.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.KioskFiles {

    public class KioskFileAuthorizeLinks {

        [JsonProperty("location")]
        private JsonHalLink _downloadLink;

        public string DownloadUrl => _downloadLink.Href;

        public KioskFileAuthorizeLinks() { }

        public KioskFileAuthorizeLinks( JsonHalLink downloadLink ) {
            _downloadLink = downloadLink;
        }
    }

    public class KioskFileAuthorizeResponse {

        [JsonProperty("_links")]
        private KioskFileAuthorizeLinks _links;

        public string DownloadUrl => _links.DownloadUrl;

        public KioskFileAuthorizeResponse() { }

        public KioskFileAuthorizeResponse( KioskFileAuthorizeLinks links ) {
            _links = links;
        }
    }

}

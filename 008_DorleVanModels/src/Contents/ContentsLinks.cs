/*
 * Reads the self, feed and template HAL links into private fields, which Json.NET sets through
 * their JsonProperty attributes; each URL property returns that link's href, or an empty string
 * when the link is absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Contents
{
    public class ContentsLinks
    {
        [Newtonsoft.Json.JsonProperty("self")]
        private JsonHalLink _selfLink;

        [Newtonsoft.Json.JsonProperty("feed")]
        private JsonHalLink _feedLink;

        [Newtonsoft.Json.JsonProperty("template")]
        private JsonHalLink _templateLink;

        public string SelfUrl => _selfLink?.Href ?? "";
        public string FeedUrl => _feedLink?.Href ?? "";
        public string TemplateUrl => _templateLink?.Href ?? "";
    }
}

/*
 * Reads the "location" link from JSON and exposes its Href as ArticleLocationUrl.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Articles
{
    public class ArticleAuthorizeLinks
    {
        [JsonProperty("location")] private JsonHalLink _articleLocationLink;
        public string ArticleLocationUrl => _articleLocationLink.Href;
    }
}

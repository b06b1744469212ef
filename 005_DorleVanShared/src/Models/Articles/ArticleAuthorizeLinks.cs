/*
 * Reads the HAL "location" link from JSON and exposes its href as ArticleLocationUrl.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Articles;

public class ArticleAuthorizeLinks
{
    [JsonProperty("location")]
    private JsonHalLink _articleLocationLink;

    public string ArticleLocationUrl => _articleLocationLink.Href;
}

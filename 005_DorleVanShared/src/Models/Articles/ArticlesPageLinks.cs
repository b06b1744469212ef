using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Articles;

public sealed class ArticlesPageLinks
{
    /// <summary>
    /// Absent "next" link gives a null NextUrl, which ArticlesPage stores unchanged.
    /// </summary>
    [JsonProperty("next")]
    private JsonHalLink _nextLink;
    
    // url to load the next page of articles
    public string NextUrl => _nextLink?.Href;
}

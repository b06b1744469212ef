/*
 * Maps an article's HAL "_links" JSON onto four private link objects and exposes each href as a
 * string; a missing link or href yields an empty string rather than null.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Articles;

public class ArticleLinks
{
    [JsonProperty("self")]
    private JsonHalLink _self;
    
    [JsonProperty("image")]
    private JsonHalLink _imageLink;
    
    [JsonProperty("thumbnail")]
    private JsonHalLink _thumbnailImageLink;
    
    [JsonProperty("content_url")]
    private JsonHalLink _contentLink;

    public string Self => _self?.Href ?? "";

    public string Image => _imageLink?.Href ?? "";

    public string ThumbnailImage => _thumbnailImageLink?.Href ?? "";

    public string Content => _contentLink?.Href ?? "";
}

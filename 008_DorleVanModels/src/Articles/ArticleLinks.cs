/*
 * Reads the self, image, thumbnail and content_url links of an article's "_links" JSON object into
 * private fields and exposes each Href as a string, returning an empty string when that link is
 * absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Articles
{
    public class ArticleLinks
    {
        [JsonProperty("self")] private JsonHalLink _self;
        [JsonProperty("image")] private JsonHalLink _imageLink;
        [JsonProperty("thumbnail")] private JsonHalLink _thumbnailImageLink;
        [JsonProperty("content_url")] private JsonHalLink _contentLink;
        public string Self => _self?.Href ?? "";
        public string Image => _imageLink?.Href ?? "";
        public string ThumbnailImage => _thumbnailImageLink?.Href ?? "";
        public string Content => _contentLink?.Href ?? "";
    }
}

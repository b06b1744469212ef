/*
 * Reads a category's articles HAL link; ArticlesUrl gives its href, or empty when missing.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Categories
{
    public sealed class ArticleCategoryLinks
    {
        [JsonProperty("articles")]
        public JsonHalLink ArticlesLink { get; private set; }

        public string ArticlesUrl => ArticlesLink?.Href ?? "";
    }
}

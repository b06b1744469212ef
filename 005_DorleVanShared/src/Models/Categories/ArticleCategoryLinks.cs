/*
 * Reduces a HAL links object to its articles URL, which is empty when the link is absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Categories;

public sealed class ArticleCategoryLinks
{
    [JsonProperty("articles")]
    public JsonHalLink? ArticlesLink { get; private set; }

    public string ArticlesUrl => ArticlesLink?.Href ?? "";
}

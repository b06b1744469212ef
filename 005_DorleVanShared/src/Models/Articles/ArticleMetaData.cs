/*
 * Holds the JSON "preview" flag from an article authorize response's metadata.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Articles;

public sealed class ArticleMetaData
{
    [JsonProperty("preview")]
    public bool IsPreview { get; set; }
}

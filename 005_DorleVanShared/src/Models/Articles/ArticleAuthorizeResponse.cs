/*
 * Deserializes an article authorize response: its metadata and, through ArticleAuthorizeLinks, the
 * URL held in its HAL location link.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Articles;

public sealed class ArticleAuthorizeResponse
{
    [JsonProperty("_links")]
    private ArticleAuthorizeLinks _links;
    
    [JsonProperty("metadata")]
    public ArticleMetaData MetaData { get; set; }

    public string ArticleLocationUrl => _links.ArticleLocationUrl;
}

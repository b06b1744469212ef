/*
 * Holds a deserialized authorize response: its metadata object and the article location URL taken
 * from the nested "_links" object.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Articles
{
    public sealed class ArticleAuthorizeResponse
    {
        [JsonProperty("_links")] private ArticleAuthorizeLinks _links;

        [JsonProperty("metadata")] public ArticleMetaData MetaData { set; get; }

        public string ArticleLocationUrl => _links.ArticleLocationUrl;
    }
}

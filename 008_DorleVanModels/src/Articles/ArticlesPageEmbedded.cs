/*
 * Holds the list read from the JSON "articles" property. Json.NET can set it through the private
 * setter because of the JsonProperty attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorleVan.Models.Articles
{
    public sealed class ArticlesPageEmbedded
    {
        public ArticlesPageEmbedded() {}

        public ArticlesPageEmbedded(IList<Article> articles = null)
        {
            Articles = articles;
        }

        [JsonProperty("articles")]
        public IList<Article> Articles { get; private set; }
    }
}

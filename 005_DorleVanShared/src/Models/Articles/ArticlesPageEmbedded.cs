/*
 * Carries the JSON "articles" array of a page's "_embedded" object; Articles stays null when none
 * was supplied.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Articles;

public sealed class ArticlesPageEmbedded
{
    [JsonProperty("articles")]
    public IList<Article> Articles { get; private set; }

    public ArticlesPageEmbedded()
    {
    }

    public ArticlesPageEmbedded(IList<Article> articles = default)
    {
        Articles = articles;
    }
}

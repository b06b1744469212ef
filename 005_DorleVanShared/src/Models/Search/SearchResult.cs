/*
 * Builds search hits for display by merging a raw hit read from JSON with cover or article
 * metadata. A deserialized hit carries only content token, widget id, text and page position. The
 * Create overloads copy those fields, together with cover or article data, into a new instance and
 * wrap an excerpt of the text around the query. A hit with a content token takes the token path;
 * other hits take the page path.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using System;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.Shared.Models.Search
{
    public class SearchResult
    {
        /// <summary>
        /// Length limit handed to TruncateAroundWord when cutting the excerpt around the query.
        /// </summary>
        private const int ResultCharCount = 100;

        /// <summary>
        /// Page-based hit: Id comes from the page's edition id and the page's position and index
        /// are copied, while title, dates, image and language come from the cover.
        /// </summary>
        public static SearchResult Create(long widgetId, Page page, string text, string query, Cover cover)
        {
            var result = new SearchResult
            {
                Id = page.EditionId,
                Title = cover.Title,
                PublishedAt = cover.PublishedAt,
                PublishedAtAsString = cover.PublishedAtAsString,
                ImageUrl = cover.ImageUncutUrl,
                Query = query,
                Text = text,
                DisplayText = CreateDisplayText(text, query),
                TextWidgetId = widgetId,
                PagePosition = page.Position,
                PageIndex = page.Index,
                Language = cover.Language,
            };

            return result;
        }

        /// <summary>
        /// If text or query is empty, truncation is skipped and the text is just wrapped. Null or
        /// empty text therefore gives "......".
        /// </summary>
        private static string CreateDisplayText(string text, string query)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(query))
            {
                return $"...{text}...";
            }

            return $"...{text.TruncateAroundWord(query, ResultCharCount)}...";
        }

        /// <summary>
        /// Rebuilds a deserialized hit with cover data. Without a content token, a Page is built
        /// with the cover id as edition and an index one below the stored position, so position 3
        /// gives index 2.
        /// </summary>
        public static SearchResult Create(SearchResult result, Cover cover, string query)
        {
            if (!result.IsContentResult)
            {
                return Create(result.TextWidgetId, new Page { EditionId = cover.Id, Position = result.PagePosition, Index = result.PagePosition - 1 }, result.Text, query, cover);
            }

            return Create(result.ContentToken, result.Text, query, cover);
        }

        /// <summary>
        /// Token-based hit: sets edition token and contents URL from the cover but no page or
        /// widget fields. PagePosition therefore keeps its -1 default and PageIndex stays 0.
        /// </summary>
        public static SearchResult Create(string contentToken, string text, string query, Cover cover)
        {
            var result = new SearchResult
            {
                Id = cover.Id,
                EditionToken = cover.Token,
                ContentToken = contentToken,
                ContentsUrl = cover.ContentsUrl,
                Title = cover.Title,
                PublishedAt = cover.PublishedAt,
                PublishedAtAsString = cover.PublishedAtAsString,
                ImageUrl = cover.ImageUncutUrl,
                Query = query,
                Text = text,
                DisplayText = CreateDisplayText(text, query)
            };

            return result;
        }

        /// <summary>
        /// Only Text is taken from the incoming hit; token and widget id are not carried over. The
        /// new result reports neither IsContentResult nor IsTextWidgetResult.
        /// </summary>
        public static SearchResult Create(SearchResult result, Article article, string query)
        {
            var result2 = new SearchResult
            {
                Id = article.Id,
                Title = article.Title,
                PublishedAt = article.PublishedAt,
                PublishedAtAsString = article.PublishedAtAsString,
                ImageUrl = article.ThumbnailImageUrl,
                Query = query,
                Text = result.Text,
                DisplayText = CreateDisplayText(result.Text, query),
            };

            return result2;
        }

        public bool IsContentResult => !string.IsNullOrEmpty(ContentToken);

        /// <summary>
        /// A content token wins: a hit with both a token and a positive widget id counts only as a
        /// content result.
        /// </summary>
        public bool IsTextWidgetResult => (TextWidgetId > 0) && (!IsContentResult);

        /// <summary>
        /// Properties marked JsonProperty are filled by Json.NET through their private setters; the
        /// others are set only by the Create methods.
        /// </summary>
        [JsonProperty("content_token")]
        public string ContentToken { get; private set; }

        [JsonProperty("widget_id")]
        public long TextWidgetId { get; private set; }

        [JsonProperty("content")]
        public string Text { get; private set; }

        /// <summary>
        /// Stays -1 when the JSON has no page position.
        /// </summary>
        [JsonProperty("page_position")]
        public int PagePosition { get; private set; } = -1;

        public int PageIndex { get; private set; }

        public string DisplayText { get; private set; }

        public string Query { get; private set; }

        public string Language { get; private set; }

        public long Id { get; private set; }

        public string EditionToken { get; private set; }

        public string ContentsUrl { get; private set; }

        public string Title { get; private set; }

        public DateTimeOffset PublishedAt { get; private set; }

        public string PublishedAtAsString { get; private set; }

        public string ImageUrl { get; private set; }

        /// <summary>
        /// Hashes the same 14 members that Equals compares, so equal results hash alike. Query is
        /// in neither, so results that differ only in Query are equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (Id, EditionToken, Title, PublishedAt, PublishedAtAsString, ImageUrl, Text, DisplayText, ContentToken, ContentsUrl, TextWidgetId, PagePosition, PageIndex, Language).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is SearchResult result2)
            {
                return (Id, EditionToken, Title, PublishedAt, PublishedAtAsString, ImageUrl, Text, DisplayText, ContentToken, ContentsUrl, TextWidgetId, PagePosition, PageIndex, Language).Equals
                ((result2.Id, result2.EditionToken, result2.Title, result2.PublishedAt, result2.PublishedAtAsString, result2.ImageUrl, result2.Text, result2.DisplayText, result2.ContentToken, result2.ContentsUrl, result2.TextWidgetId, result2.PagePosition, result2.PageIndex, result2.Language));
            }

            return false;
        }

        public override string ToString()
        {
            return $"[SearchResult: PageIndex={PageIndex}, EditionId={Id}]";
        }
    }
}

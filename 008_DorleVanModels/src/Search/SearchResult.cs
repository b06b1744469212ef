/*
 * Represents one search hit, either read from JSON with a page position, content token, widget id
 * and text, or built by the Create factories from a page, cover or article. The
 * Create(SearchResult, Cover, string) overload picks the content-token path or the page path by
 * IsContentResult. Every factory fills DisplayText through CreateDisplayText. Equality and hashing
 * cover all stored fields except Query.
 */
using Newtonsoft.Json;
using DorleVan.Models.Articles;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions.Pages;
using System;

namespace DorleVan.Models.Search
{
    public class SearchResult
    {
        private const int ResultCharCount = 100;

        [JsonProperty("page_position")]
        public int PagePosition { get; private set; } = -1;

        [JsonProperty("content_token")]
        public string ContentToken { get; private set; }

        [JsonProperty("widget_id")]
        public long TextWidgetId { get; private set; }

        [JsonProperty("content")]
        public string Text { get; private set; }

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

        public bool IsContentResult => !string.IsNullOrEmpty(ContentToken);

        /// <summary>
        /// A positive widget id counts only when no content token is present, so a result never
        /// reports both kinds at once.
        /// </summary>
        public bool IsTextWidgetResult => TextWidgetId > 0 && !IsContentResult;

        public static SearchResult Create(long widgetId, Page page, string text, string query, Cover cover)
        {
            return new SearchResult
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
                Language = cover.Language
            };
        }

		/// <summary>
		/// Both branches wrap the text in ellipses. With an empty query or empty text the whole
		/// text is kept, so text "abc" with an empty query gives "...abc...". Otherwise the text is
		/// cut around the query by TruncateAroundWord with a limit of ResultCharCount (100).
		/// </summary>
		private static string CreateDisplayText(string text, string query)
		{
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(query))
			{
				return "..." + text + "...";
			}

			return "..." + text.TruncateAroundWord(query, ResultCharCount) + "...";
		}

		public static SearchResult Create(SearchResult result, Cover cover, string query)
        {
            if (!result.IsContentResult)
            {
                // Rebuilds the page from the stored position, treating it as one-based: position 3
                // becomes index 2. The edition id comes from the cover.
                return Create(result.TextWidgetId, new Page { EditionId = cover.Id, Position = result.PagePosition, Index = result.PagePosition - 1 }, result.Text, query, cover);
            }

            return Create(result.ContentToken, result.Text, query, cover);
        }

        public static SearchResult Create(string contentToken, string text, string query, Cover cover)
        {
            return new SearchResult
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
        }

        /// <summary>
        /// Takes only the article fields and the result's text. Content token and widget id stay
        /// unset, so the new result is neither a content result nor a text-widget result.
        /// </summary>
        public static SearchResult Create(SearchResult result, Article article, string query)
        {
            return new SearchResult
            {
                Id = article.Id,
                Title = article.Title,
                PublishedAt = article.PublishedAt,
                PublishedAtAsString = article.PublishedAtAsString,
                ImageUrl = article.ThumbnailImageUrl,
                Query = query,
                Text = result.Text,
				DisplayText = CreateDisplayText(result.Text, query)
			};
        }

        public override int GetHashCode()
        {
            // The fields after Text are grouped into an inner tuple. Equals below uses the same
            // layout, so a field added here must be added there too.
            return (Id, EditionToken, Title, PublishedAt, PublishedAtAsString, ImageUrl, Text, (DisplayText, ContentToken, ContentsUrl, TextWidgetId, PagePosition, PageIndex, Language)).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is SearchResult result &&
                (Id, EditionToken, Title, PublishedAt, PublishedAtAsString, ImageUrl, Text, (DisplayText, ContentToken, ContentsUrl, TextWidgetId, PagePosition, PageIndex, Language)).Equals((result.Id, result.EditionToken, result.Title, result.PublishedAt, result.PublishedAtAsString, result.ImageUrl, result.Text, (result.DisplayText, result.ContentToken, result.ContentsUrl, result.TextWidgetId, result.PagePosition, result.PageIndex, result.Language)));
        }

        public override string ToString()
        {
            return string.Format($"[SearchResult: PageIndex={PageIndex}, EditionId={Id}]");
        }
    }
}

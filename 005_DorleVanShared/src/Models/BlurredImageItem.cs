/*
 * Builds a display item of title, subtitle and image URL from a search result, a bookmark or a
 * cover, so one blurred-image view can show any of the three the same way. The subtitle is each
 * source's published-at string, and covers supply their uncut image URL.
 */
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Search;

namespace DorleVan.Shared.Models
{
    public sealed class BlurredImageItem
    {
        private BlurredImageItem(string title, string subtitle, string imageUrl)
        {
            Title = title;
            Subtitle = subtitle;
            ImageUrl = imageUrl;
        }

        public static BlurredImageItem From(SearchResult searchResult) => new BlurredImageItem(searchResult.Title, searchResult.PublishedAtAsString, searchResult.ImageUrl);
        public static BlurredImageItem From(Bookmark bookmark) => new BlurredImageItem(bookmark.EditionTitle, bookmark.EditionPublishedAtAsString, bookmark.CoverImageUrl);
        public static BlurredImageItem From(Covers.Cover cover) => new BlurredImageItem(cover.Title, cover.PublishedAtAsString, cover.ImageUncutUrl);

        public string Title { get; }
        public string Subtitle { get; }
        public string ImageUrl { get; }
    }
}

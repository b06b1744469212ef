/*
 * Builds share links for the app, an article, a cover, a page, a text widget in a given locale, or
 * a content item, each as a Task of a nullable Uri.
 */
using System;
using System.Threading.Tasks;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Services.DynamicLink
{
    public interface IDynamicLinkCreator
    {
        /// <summary>
        /// The result is nullable, so every caller must handle the case where no link comes back.
        /// </summary>
        Task<Uri?> CreateForAppAsync();

        Task<Uri?> CreateForArticleAsync(Article article);

        Task<Uri?> CreateForCoverAsync(Cover cover);

        Task<Uri?> CreateForPageAsync(IPage page);

        Task<Uri?> CreateForTextWidgetAsync(Widget textWidget, string locale);

        Task<Uri?> CreateForContentItemAsync(ContentItem contentItem);

        bool IsEnabled { get; }
    }
}

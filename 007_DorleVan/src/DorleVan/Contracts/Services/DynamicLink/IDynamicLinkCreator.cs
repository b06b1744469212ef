/*
 * Contract for asynchronously creating link URIs for the app and for an article, cover, page, text
 * widget or content item, plus an enabled flag.
 */
using System.Threading.Tasks;

using DorleVan.Models.Articles;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Contracts.Services.DynamicLink
{
    public interface IDynamicLinkCreator
    {
        Task<System.Uri> CreateForAppAsync();
        Task<System.Uri> CreateForArticleAsync(Article article);
        Task<System.Uri> CreateForCoverAsync(Cover cover);
        Task<System.Uri> CreateForPageAsync(IPage page);
        /// <summary>
        /// Text widget links also take a locale string.
        /// </summary>
        Task<System.Uri> CreateForTextWidgetAsync(Widget textWidget, string locale);
        Task<System.Uri> CreateForContentItemAsync(ContentItem contentItem);
        bool IsEnabled { get; }
    }
}

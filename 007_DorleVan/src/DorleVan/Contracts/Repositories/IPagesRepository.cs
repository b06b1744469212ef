using System;
using System.Reactive;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.Repositories
{
    /// <summary>
    /// Looks pages up by page id alone, with no edition id.
    /// </summary>
    public interface IPagesRepository
    {
        /// <summary>
        /// Gets the page with the given page id.
        /// </summary>
        /// <param name="pageId">The page identifier.</param>
        /// <returns>The page with the given page id</returns>
        IObservable<Page> GetPage(long pageId);
    }
}

using System.Collections.Generic;
using DorleVan.Models;

// ReSharper disable once CheckNamespace
namespace DorleVan.Contracts.Repositories
{
    public interface IExternalLinksRepository
    {
        /// <summary>
        /// Gets all external links of the given category.
        /// </summary>
        /// <param name="category">The category to retrieve all external links for.</param>
        /// <returns>The list of all external links for the given category.</returns>
        System.IObservable<IList<ExternalLink>> GetExternalLinks(string category);

        /// <summary>
        /// Removes links of every category at once. This interface has no per-category delete.
        /// </summary>
        void DeleteAllExternalLinks();
    }
}

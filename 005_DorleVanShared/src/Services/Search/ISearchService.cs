/*
 * Search contract: starting a query returns Unit, while article results, cover results and their
 * busy flags arrive on separate observables. Cancel is a void call.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.Services.Search
{
    public interface ISearchService : IDisposable
    {
        /// <summary>
        /// Omitting editionId searches with the Edition.IdForAll constant.
        /// </summary>
        IObservable<Unit> Search(string query, long editionId = Edition.IdForAll);

        void Cancel();

        IObservable<IList<SearchResult>> ArticleSearchResults { get; }

        IObservable<IList<SearchResult>> CoverSearchResults { get; }

        IObservable<bool> IsSearchingArticles { get; }

        IObservable<bool> IsSearchingCovers { get; }
    }
}

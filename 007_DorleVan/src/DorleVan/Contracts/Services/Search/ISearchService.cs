/*
 * Search returns only Unit; article and cover results and their busy flags arrive through four
 * separate observables. editionId defaults to Edition.IdForAll, and Cancel is synchronous.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Search;
using DorleVan.Models.Editions;

namespace DorleVan.Contracts.Services.Search
{
    public interface ISearchService : IDisposable
    {
        IObservable<Unit> Search(string query, long editionId = Edition.IdForAll);

        void Cancel();


        IObservable<IList<SearchResult>> ArticleSearchResults { get; }

        IObservable<IList<SearchResult>> CoverSearchResults { get; }


        IObservable<bool> IsSearchingArticles { get; }

        IObservable<bool> IsSearchingCovers { get; }
    }
}

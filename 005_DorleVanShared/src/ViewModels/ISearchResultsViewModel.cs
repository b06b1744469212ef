/*
 * Read-only state for search results: a progress flag, the results as a flat list and as groupings
 * keyed by long, group indexes, and count text.
 */
using DorleVan.Shared.Models.Search;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Shared.ViewModels
{
    public interface ISearchResultsViewModel : IDisposable, IActivatableViewModel
    {
        bool ShowProgressIndicator { get; }

        IList<SearchResult> SearchResults { get; }
        IGrouping<long, SearchResult>[] SearchResultGroups { get; }
        int[] SearchResultGroupIndexes { get; }

        string ResultsCountText { get; }
    }
}

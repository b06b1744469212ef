/*
 * Contract for search results, given both as a flat list and grouped by a long key, with a count
 * text and a progress flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorleVan.Models.Search;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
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

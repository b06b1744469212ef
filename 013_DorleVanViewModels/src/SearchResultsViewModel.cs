/*
 * Turns one tab's search stream (articles or covers) from the search service into bindable
 * properties. The constructor stores its settings, resolves the service and calls Initialize.
 * OnStart wires every derived property into the given disposables. SearchResults sorts each
 * emitted batch. SearchResultGroups and ResultsCountText are built from SearchResults, and
 * SearchResultGroupIndexes is built from the groups. So one new batch flows down the whole chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Services.Search;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using DorleVan.Models.Search;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class SearchResultsViewModel : ViewModelBase, ISearchResultsViewModel
    {
        private readonly bool _isMainSearch;
        private readonly MainViewTab _searchType;
        private readonly ISearchService _searchService;

        public SearchResultsViewModel(bool isMainSearch, MainViewTab searchType,
            ISearchService? searchService = null,
            IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
            _isMainSearch = isMainSearch;
            _searchType = searchType;
            // Falls back to the search service registered with Splat's Locator when none is passed
            // in.
            _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
            
            Initialize();
        }
        
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
        }
        
        // Init properties

        private void InitProperties(CompositeDisposable disposables)
        {
            // Each property listens through WhenAnyValue, so a later property still picks up
            // values set by an earlier one.
            InitShowProgressIndicatorProperty(disposables);
            InitSearchResultsProperty(disposables);
            InitSearchResultGroupsProperty(disposables);
            InitSearchResultGroupIndexesProperty(disposables);
            InitResultsCountTextProperty(disposables);
        }

        [ObservableAsProperty]
        public bool ShowProgressIndicator { get; }

        private void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // Any tab value other than Article uses the cover streams.
            var source = _searchType == MainViewTab.Article
                ? _searchService.IsSearchingArticles
                : _searchService.IsSearchingCovers;
            
            // The subscription behind the Fody-generated property is added to the disposables, so
            // it ends with them.
            source.ToPropertyEx(this, x => x.ShowProgressIndicator)
                .DisposeWith(disposables);
        }

        [ObservableAsProperty]
        public IList<SearchResult> SearchResults { get; }

        private void InitSearchResultsProperty(CompositeDisposable disposables)
        {
            // Sorts newest PublishedAt first, then by ascending Id, then by ascending PageIndex.
            // For example, three results on the same date with (Id, page) of (5, 2), (5, 0) and
            // (3, 1) come out as (3, 1), (5, 0), (5, 2).
            var source = (_searchType == MainViewTab.Article ? _searchService.ArticleSearchResults : _searchService.CoverSearchResults)
                .Select(x => x.OrderByDescending(y => y.PublishedAt).ThenBy(y => y.Id).ThenBy(y => y.PageIndex).ToList());
            
            // The property's current value is used as the initial value until the first batch
            // arrives.
            source.ToPropertyEx(this, x => x.SearchResults, SearchResults)
                .DisposeWith(disposables);
        }
        
        // This property is for a hack ...
        // It groups the search results to determine which one should have a divider below it
        
        [ObservableAsProperty]
        public IGrouping<long, SearchResult>[] SearchResultGroups { get; }

        private void InitSearchResultGroupsProperty(CompositeDisposable disposables)
        {
            // WhereNotNull skips the unset value from before any results arrive.
            var source = this.WhenAnyValue(x => x.SearchResults)
                .WhereNotNull()
                .Select(x => x.GroupBy(s => s.Id).ToArray());
            
            source.ToPropertyEx(this, x => x.SearchResultGroups, SearchResultGroups)
                .DisposeWith(disposables);
        }

        // The first index of every group ...
        // ... The group key is the Id

        [ObservableAsProperty]
        public int[] SearchResultGroupIndexes { get; }
        
        private void InitSearchResultGroupIndexesProperty(CompositeDisposable disposables)
        {
            var source = this.WhenAnyValue(x => x.SearchResultGroups)
                .WhereNotNull()
                .Select(x => x.ToGroupIndexes().ToArray());
            
            // Only non-null groups reach this point, so the index array is always rebuilt from a
            // full set of groups.
            source.ToPropertyEx(this, x => x.SearchResultGroupIndexes, SearchResultGroupIndexes)
                .DisposeWith(disposables);
        }

        [ObservableAsProperty]
        public string ResultsCountText { get; }
        
        private void InitResultsCountTextProperty(CompositeDisposable disposables)
        {
            // StartWith provides an empty list, so the text shows zero counts right away.
            // WhereNotNull then drops the null that WhenAnyValue emits before results exist.
            var source = this.WhenAnyValue(x => x.SearchResults)
                .StartWith(new List<SearchResult>())
                .WhereNotNull()
                .Select(x => _isMainSearch ? GetMainSearchResultsCountText(x) : GetReaderSearchResultsCountText(x));
            
            source.ToPropertyEx(this, x => x.ResultsCountText)
                .DisposeWith(disposables);
        }
        
        private string GetMainSearchResultsCountText(ICollection<SearchResult> searchResults)
        {
            // The main search fills in the total number of results and the number of distinct Ids.
            // For example, results with Ids 5, 5 and 3 give 3 and 2.
            return (_searchType == MainViewTab.Article
                    ? Localization.Translations.article_search_results_count_kiosk
                    : Localization.Translations.search_results_count_kiosk)
                .WithParams(searchResults.Count, searchResults.Distinct((lhs, rhs) => lhs.Id == rhs.Id).Count());
        }
        
        private static string GetReaderSearchResultsCountText(ICollection<SearchResult> searchResults)
        {
            // The reader search text uses only the total count. The method is static because it
            // reads no instance state.
            return Localization.Strings.search_results_count_reader
                .WithParams(searchResults.Count);
        }
    }
}

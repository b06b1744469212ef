/*
 * Turns one search service's results, either articles or covers, into sorted, grouped and counted
 * properties for binding. A chain of derived properties is set up in OnStart: the service's result
 * stream becomes SearchResults, each new SearchResults feeds SearchResultGroups, and each new
 * group array feeds SearchResultGroupIndexes. ResultsCountText also follows SearchResults. The
 * search type fixed at construction picks which service streams are read, and the main-search flag
 * picks the wording of the count. Every subscription is added to the disposables passed to
 * OnStart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Services.Search;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class SearchResultsViewModel : ViewModelBase, ISearchResultsViewModel
{
    private readonly bool _isMainSearch;
    private readonly TabType _searchType;
    private readonly ISearchService _searchService;

    public SearchResultsViewModel(
        bool isMainSearch,
        TabType searchType,
        ISearchService? searchService = null,
        IScheduler? bindingScheduler = null)
        : base(bindingScheduler: bindingScheduler)
    {
        _isMainSearch = isMainSearch;
        _searchType = searchType;
        // When no service is passed in, it is resolved from the Splat locator.
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>();

        Initialize();
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitProperties(disposables);
    }

    private void InitProperties(CompositeDisposable disposables)
    {
        InitShowProgressIndicatorProperty(disposables);
        InitSearchResultsProperty(disposables);
        InitSearchResultGroupsProperty(disposables);
        InitSearchResultGroupIndexesProperty(disposables);
        InitResultsCountTextProperty(disposables);
    }

    private void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
    {
        // Any type other than Articles, not only Covers, reads the cover search state.
        var showProgress = _searchType == TabType.Articles
            ? _searchService.IsSearchingArticles
            : _searchService.IsSearchingCovers;
        
        showProgress
            .ToPropertyEx(this, x => x.ShowProgressIndicator)
            .DisposeWith(disposables);
    }

    private void InitSearchResultsProperty(CompositeDisposable disposables)
    {
        var results = _searchType == TabType.Articles
            ? _searchService.ArticleSearchResults
            : _searchService.CoverSearchResults;
        
        // Sorts newest PublishedAt first, then by ascending Id, then by ascending PageIndex. For
        // example, two hits with the same date and Ids 7 and 3 put Id 3 first, and pages 2 and 0
        // of one Id put page 0 first. ToList fixes the sorted order as a snapshot for grouping and
        // counting.
        results
            .Select(x => x.OrderByDescending(y => y.PublishedAt)
                .ThenBy(y => y.Id)
                .ThenBy(y => y.PageIndex)
                .ToList())
            .ToPropertyEx(this, x => x.SearchResults, initialValue: SearchResults)
            .DisposeWith(disposables);
    }

    private void InitSearchResultGroupsProperty(CompositeDisposable disposables)
    {
        // WhereNotNull skips the null value held before the first results arrive. GroupBy keeps
        // keys in order of first appearance, so the groups follow the sort above.
        this.WhenAnyValue(x => x.SearchResults)
            .WhereNotNull()
            .Select(x => x.GroupBy(s => s.Id).ToArray())
            .ToPropertyEx(this, x => x.SearchResultGroups, initialValue: SearchResultGroups)
            .DisposeWith(disposables);
    }

    private void InitSearchResultGroupIndexesProperty(CompositeDisposable disposables)
    {
        this.WhenAnyValue(x => x.SearchResultGroups)
            .WhereNotNull()
            .Select(x => x.ToGroupIndexes().ToArray())
            .ToPropertyEx(this, x => x.SearchResultGroupIndexes, initialValue: SearchResultGroupIndexes)
            .DisposeWith(disposables);
    }

    private void InitResultsCountTextProperty(CompositeDisposable disposables)
    {
        // StartWith gives a zero-count text before any results exist, because the empty list is
        // emitted ahead of the non-null values.
        this.WhenAnyValue(x => x.SearchResults)
            .WhereNotNull()
            .StartWith(new List<SearchResult>())
            .Select(x => _isMainSearch ? GetMainSearchResultsCountText(x) : GetReaderSearchResultsCountText(x))
            .ToPropertyEx(this, x => x.ResultsCountText)
            .DisposeWith(disposables);
    }

    private string GetMainSearchResultsCountText(ICollection<SearchResult> searchResults)
    {
        // Passes the total hit count and the number of distinct Ids. For example, five hits spread
        // over two Ids give (5, 2).
        return (_searchType == TabType.Articles
            ? Translations.article_search_results_count_kiosk
            : Translations.search_results_count_kiosk).WithParams(
                searchResults.Count,
                searchResults.Distinct((lhs, rhs) => lhs.Id == rhs.Id).Count()
            );
    }

    private static string GetReaderSearchResultsCountText(ICollection<SearchResult> searchResults)
    {
        // The reader text gets only the total hit count.
        return Translations.search_results_count_reader.WithParams(searchResults.Count);
    }

    public bool ShowProgressIndicator { [ObservableAsProperty] get; }

    public IList<SearchResult> SearchResults { [ObservableAsProperty] get; }

    public IGrouping<long, SearchResult>[] SearchResultGroups { [ObservableAsProperty] get; }

    public int[] SearchResultGroupIndexes { [ObservableAsProperty] get; }

    public string ResultsCountText { [ObservableAsProperty] get; }
}

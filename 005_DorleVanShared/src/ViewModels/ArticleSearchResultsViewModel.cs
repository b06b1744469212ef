/*
 * Keeps the ids of the latest article search results and, when a result is clicked, opens the
 * article carousel on that result with all found ids. Clicks are ignored until a result list has
 * arrived.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Search;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ArticleSearchResultsViewModel : ViewModelBase, IArticleSearchResultsViewModel
{
    private readonly INavigationService _navigationService;
    private readonly ISearchService _searchService;

    public ArticleSearchResultsViewModel(
        INavigationService? navigationService = default,
        ISearchService? searchService = default,
        IScheduler? bindingScheduler = default)
        : base(bindingScheduler)
    {
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>()!;

        Initialize();
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitFoundArticleIdsProperty(disposables);
        InitNavigationToArticle(disposables);
    }

    private void InitFoundArticleIdsProperty(CompositeDisposable disposables)
    {
        // Each result list becomes an array of its ids, in result order. The current
        // FoundArticleIds value serves as the initial value.
        _searchService.ArticleSearchResults
            .Select(x => x.Select(y => y.Id).ToArray())
            .ToPropertyEx(this, x => x.FoundArticleIds, FoundArticleIds)
            .DisposeWith(disposables);
    }

    private void InitNavigationToArticle(CompositeDisposable disposables)
    {
        // The carousel opens at the clicked id's index and receives the full id array. For
        // example, ids [4, 7, 9] and a click on 7 open index 1. Math.Max turns any negative index,
        // such as for an id that is not in the array, into 0, the first article.
        this.WhenAnyObservable(x => x.ClickedSearchResults)
            .Where(_ => FoundArticleIds != null)
            .SubscribeSafe(x => _navigationService.NavigateToArticlesCarouselView(
                Math.Max(FoundArticleIds!.IndexOf(x.Id), 0), articleIds: FoundArticleIds))
            .DisposeWith(disposables);
    }

    [ObservableAsProperty]
    private long[]? FoundArticleIds { get; }

    /// <summary>
    /// The view assigns its click stream here. Reassigning it switches the navigation subscription
    /// to the new stream.
    /// </summary>
    [Reactive] public IObservable<SearchResult>? ClickedSearchResults { private get; set; }
}

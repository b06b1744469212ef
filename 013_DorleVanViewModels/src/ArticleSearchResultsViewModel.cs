/*
 * Turns each batch of search results into an array of article ids and, when a result is clicked,
 * opens the article carousel at that result's position in the array. Both subscriptions are set up
 * in OnStart and are tied to its disposables. The id array is the state that the click handler
 * reads.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DynamicData;

using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Search;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Search;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Splat;

namespace DorleVan.ViewModels
{
    public sealed class ArticleSearchResultsViewModel : ViewModelBase, IArticleSearchResultsViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISearchService _searchService;

        /// <summary>
        /// Whatever observable is assigned here replaces the previous one, because
        /// WhenAnyObservable in InitNavigationToArticle follows only the latest.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        public IObservable<SearchResult> ClickedSearchResults { private get; set; }

        /// <summary>
        /// Holds the ids of the latest result batch in result order, and stays null until the first
        /// batch arrives.
        /// </summary>
        [ObservableAsProperty]
        private long[] FoundArticleIds { get; }

        public ArticleSearchResultsViewModel(INavigationService navigationService = null,
                                             ISearchService searchService = null,
                                             System.Reactive.Concurrency.IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Null arguments fall back to the Splat service locator.
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _searchService = searchService ?? Locator.Current.GetService<ISearchService>();

            Initialize();
        }

        protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // The id property is wired first because the click handler reads it.
            InitFoundArticleIdsProperty(disposables);
            InitNavigationToArticle(disposables);
        }

        private void InitFoundArticleIdsProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _searchService.ArticleSearchResults
                          .Select(x => x.Select(y => y.Id).ToArray())
                          .ToPropertyEx(this, x => x.FoundArticleIds, FoundArticleIds)
                          .DisposeWith(disposables);
        }

        private void InitNavigationToArticle(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Clicks that come before any result batch are dropped. With ids [7, 12, 30], a click
            // on id 12 opens index 1. An id that is not in the array gives an index below zero,
            // which Math.Max turns into 0, the first article.
            this.WhenAnyObservable(x => x.ClickedSearchResults)
                .Where(_ => FoundArticleIds != null)
                .SubscribeSafe(x =>
                            {
                                _navigationService.NavigateToArticlesCarouselView(Math.Max(FoundArticleIds.IndexOf(x.Id), 0),
                                                                                  FoundArticleIds);
                             })
                .DisposeWith(disposables);
        }
    }
}

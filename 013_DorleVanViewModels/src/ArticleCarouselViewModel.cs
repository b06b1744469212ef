/*
 * Shows a swipeable set of article pages and tracks which page is current. At start, articles from
 * GetArticles are turned into page view models with the injected factory, and the selected page
 * position is combined with that list to pick CurrentViewModel. When activated, the current page's
 * LoadCommand runs each time the current page changes. On dispose, the page view models built here
 * are disposed on a separate scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Utility;
using DorleVan.ViewModels.Base;

namespace DorleVan.ViewModels
{
    public sealed partial class ArticleCarouselViewModel : ViewModelBase, IArticleCarouselViewModel
    {
        /// <summary>
        /// Called once per article to build that article's page view model; the carousel owns every
        /// result and disposes them in Dispose.
        /// </summary>
        private readonly ArticleViewModelFactory _articleViewModelFactory;
        private readonly long[] _articleIds;
        private readonly IArticleCategoriesRepository _categoriesRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly IScheduler _disposeScheduler;
        private readonly IScheduler _bindingScheduler;

        /// <summary>
        /// Any repository or scheduler left null is resolved from the Splat Locator. The base
        /// constructor gets the caller's bindingScheduler as passed, which may still be null.
        /// </summary>
        public ArticleCarouselViewModel(
            ArticleViewModelFactory articleViewModelFactory,
            long[] articleIds = null,
            IArticleCategoriesRepository categoriesRepository = null,
            IArticlesRepository articlesRepository = null,
            IScheduler disposeScheduler = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            _articleViewModelFactory = articleViewModelFactory;
            _articleIds = articleIds;

            _categoriesRepository = categoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>();
            _articlesRepository = articlesRepository ?? Locator.Current.GetService<IArticlesRepository>();

            _disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>().DisposeScheduler;
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            Initialize();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitProperties(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitCurrentArticleViewModelProperty(disposables);
            InitArticleViewModelsProperty(disposables);
        }

        private void InitCurrentArticleViewModelProperty(CompositeDisposable disposables)
        {
            // The list is paired with whichever observable is assigned to SelectedPagePosition;
            // WhenAnyObservable moves to a new observable when the property is replaced. With
            // three pages and position 2, x[2] makes the third page current. Repeated equal
            // positions are dropped, so the same page is not pushed twice in a row.
            this
                .WhenAnyValue(x => x.ViewModels)
                .WhereHasItems()
                .CombineLatest(
                    this
                        .WhenAnyObservable(x => x.SelectedPagePosition)
                        .DistinctUntilChanged(),
                    (x, y) => x[y])
                .ObserveOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.CurrentViewModel)
                .DisposeWith(disposables);
        }

        private void InitArticleViewModelsProperty(CompositeDisposable disposables)
        {
            // Only the first article list is used, so later emissions from GetArticles never
            // rebuild the pages. The factory runs once per article, and ToList materialises the
            // pages so indexing by position reuses the same instances.
            GetArticles()
                .FirstAsync()
                .Select(x => x
                    .Select(y => _articleViewModelFactory(y))
                    .ToList())
                .ObserveOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.ViewModels)
                .DisposeWith(disposables);
        }

        public void OnActivated(CompositeDisposable disposables)
        {
            HandleArticleAuthorization(disposables);
        }

        private void HandleArticleAuthorization(CompositeDisposable disposables)
        {
            // Switch drops the subscription to the previous page's load when the current page
            // changes. A slow load for a page the user has already swiped past is no longer
            // observed, and only the latest page's LoadCommand execution stays subscribed.
            this
                .WhenAnyValue(x => x.CurrentViewModel)
                .WhereNotNull()
                .Select(x => x.LoadCommand.Execute())
                .Switch()
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Page disposal is queued on the dispose scheduler after base disposal. ViewModels is
            // null if the articles never loaded, which the null-conditional covers.
            _disposeScheduler
                .Schedule(() => ViewModels?.ForEach((_, x) => x.Dispose()));
        }

        [Reactive] public IObservable<int> SelectedPagePosition { get; set; }

        public bool IsSharingAllowed => true;

        [ObservableAsProperty] public IWebTextViewModel CurrentViewModel { get; }

        [ObservableAsProperty] public IList<IWebTextViewModel> ViewModels { get; }

        public int InitialPagePosition => -1;
    }
}

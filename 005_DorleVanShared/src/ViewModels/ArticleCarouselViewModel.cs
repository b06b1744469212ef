/*
 * Shows a swipeable set of article view models and tracks the one on the current page. The
 * articles come either from a fixed list of ids or from the selected category, and are read once
 * and turned into child view models by the factory. The current page is the newest list indexed by
 * the newest distinct page position. On activation, each newly current page has its load command
 * run. On dispose, the category selector and all child view models are released on the dispose
 * scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.ViewModels.Factories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ArticleCarouselViewModel : ViewModelBase, IArticleCarouselViewModel
{
    private readonly ArticleViewModelFactory _articleViewModelFactory;
    private readonly IArticleCategorySelector _categorySelector;
    /// <summary>
    /// When null or empty, articles are taken from the current category instead of by id.
    /// </summary>
    private readonly long[]? _articleIds;
    private readonly IArticlesRepository _articlesRepository;
    private readonly IScheduler _disposeScheduler;

    public ArticleCarouselViewModel(
        ArticleViewModelFactory articleViewModelFactory,
        IArticleCategorySelector categorySelector,
        long[]? articleIds = default,
        IArticlesRepository? articlesRepository = default,
        IScheduler? disposeScheduler = default,
        IScheduler? bindingScheduler = default)
        : base(bindingScheduler)
    {
        _articleViewModelFactory = articleViewModelFactory;
        _categorySelector = categorySelector;
        _articleIds = articleIds;
        // Dependencies left null are resolved from the Splat service locator.
        _articlesRepository = articlesRepository ?? Locator.Current.GetService<IArticlesRepository>()!;
        _disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>()!.DisposeScheduler;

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
        // The latest non-empty list is paired with the latest distinct position, and the position
        // is used directly as the list index. For example, a list of 3 items and position 2 yield
        // the third item. WhenAnyObservable follows whichever position stream is currently
        // assigned to SelectedPagePosition.
        this.WhenAnyValue(x => x.ViewModels)
            .WhereHasItems()
            .CombineLatest(
                this.WhenAnyObservable(x => x.SelectedPagePosition).DistinctUntilChanged(),
                (x, y) => x[y])
            .ObserveOn(_bindingScheduler)
            .ToPropertyEx(this, x => x.CurrentViewModel)
            .DisposeWith(disposables);
    }

    private void InitArticleViewModelsProperty(CompositeDisposable disposables)
    {
        // FirstAsync takes only the first list the source emits, so later repository emissions
        // never rebuild the pages.
        GetArticles()
            .FirstAsync()
            .Select(x => x
                .Select(y => _articleViewModelFactory.Invoke(y))
                .ToList<IWebTextViewModel>())
            .ObserveOn(_bindingScheduler)
            .ToPropertyEx(this, x => x.ViewModels)
            .DisposeWith(disposables);
    }

    private IObservable<IList<Article>> GetArticles()
    {
        // For example, null or [] takes the category path, while [5, 9] loads those two ids. In
        // the category path, every category emission is flattened into its article list.
        return _articleIds is not { Length: > 0 }
            ? _categorySelector.GetCurrentCategory().SelectMany(_articlesRepository.GetArticlesOfCategory)
            : _articlesRepository.GetArticlesByIds(_articleIds);
    }

    public void OnActivated(CompositeDisposable disposables)
    {
        HandleArticleAuthorization(disposables);
    }

    private void HandleArticleAuthorization(CompositeDisposable disposables)
    {
        // Switch keeps only the load of the newest current page. Moving to another page drops the
        // subscription to the previous page's load.
        this.WhenAnyValue(x => x.CurrentViewModel)
            .WhereNotNull()
            .Select(x => x.LoadCommand.Execute())
            .Switch()
            .SubscribeSafe()
            .DisposeWith(disposables);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // The category selector and every child view model are disposed on the dispose scheduler,
        // after base disposal has run. When ViewModels is still null, only the selector is
        // disposed.
        _disposeScheduler.Schedule(() =>
        {
            _categorySelector.Dispose();
            ViewModels?.ForEach((_, x) => x.Dispose());
        });
    }

    [Reactive] public IObservable<int>? SelectedPagePosition { get; set; }
    public bool IsSharingAllowed => true;
    [ObservableAsProperty] public IWebTextViewModel? CurrentViewModel { get; }
    [ObservableAsProperty] public IList<IWebTextViewModel>? ViewModels { get; }
    public int InitialPagePosition => -1;
}

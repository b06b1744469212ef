/*
 * Runs search queries through the search service for one edition, or for all editions by default.
 * It also exposes which search tabs to show and a combined searching flag. On activation, the tab
 * list and all-caps flag are read from the branding settings in the app settings repository. Each
 * query from the assigned SearchQueries stream is passed to the service. CancelSearch forwards to
 * the service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Search;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.ViewModels;

public sealed class SearchViewModel : ViewModelBase, ISearchViewModel
{
    private readonly ISearchService _searchService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly long _editionId;

    public SearchViewModel(
        long editionId = Edition.IdForAll,
        ISearchService? searchService = null,
        IAppSettingsRepository? appSettingsRepository = null,
        IScheduler? bindingScheduler = null)
        : base(bindingScheduler: bindingScheduler)
    {
        _editionId = editionId;
        // Dependencies that are not passed in are resolved from the Splat locator.
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();

        Initialize();
    }

    protected override void OnStartWithActivation(CompositeDisposable disposables)
    {
        InitTabTypesProperty(disposables);
        InitIsTabsAllCapsProperty(disposables);
        HandleSearchQueries(disposables);
    }

    private void InitTabTypesProperty(CompositeDisposable disposables)
    {
        // Keeps only Articles and Covers, removes duplicates and keeps branding order. For
        // example, Covers, Other, Covers, Articles gives Covers, Articles. A list equal to the
        // current TabTypes is dropped, so an unchanged tab set raises no new value.
        _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.Tabs)
            .Select(x => x.Select(y => y.Type)
                .Where(y => y is TabType.Articles or TabType.Covers)
                .Distinct()
                .ToList())
            .Where(x => !x.SequenceEqualSafe(TabTypes))
            .ToPropertyEx(this, x => x.TabTypes, initialValue: TabTypes)
            .DisposeWith(disposables);
    }

    private void InitIsTabsAllCapsProperty(CompositeDisposable disposables)
    {
        _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsKioskTabsAllCapsEnabled)
            .ToPropertyEx(this, x => x.IsTabsAllCaps)
            .DisposeWith(disposables);
    }

    private void HandleSearchQueries(CompositeDisposable disposables)
    {
        // WhenAnyObservable follows whichever stream SearchQueries holds at the moment. With
        // SelectMany, every query's search is subscribed, and the next query does not end an
        // earlier one.
        this.WhenAnyObservable(x => x.SearchQueries)
            .SelectMany(x => _searchService.Search(x, _editionId))
            .SubscribeSafe()
            .DisposeWith(disposables);
    }

    public void CancelSearch()
    {
        // Cancellation is left to the service, which owns the running searches.
        _searchService.Cancel();
    }

    public IList<TabType> TabTypes { [ObservableAsProperty] get; }

    /// <summary>
    /// Callers only assign this property. The private getter is read by HandleSearchQueries.
    /// </summary>
    [Reactive]
    public IObservable<string>? SearchQueries { private get; set; }

    /// <summary>
    /// Emits whenever either kind of search changes state; the value is true while either search runs.
    /// </summary>
    public IObservable<bool> IsSearching => Observable.CombineLatest(_searchService.IsSearchingArticles.StartWith(false),
        _searchService.IsSearchingCovers.StartWith(false), (articles, covers) => articles || covers).DistinctUntilChanged();
    
    public bool IsTabsAllCaps { [ObservableAsProperty] get; }
}

/*
 * Exposes search state for a view. The tabs and their capitalisation follow the branding settings
 * in the app settings repository. Each string from the observable assigned to SearchQueries is
 * sent to the search service with the edition id fixed at construction. The subscriptions are made
 * in OnStartWithActivation and disposed with its CompositeDisposable. IsSearching seeds both
 * service streams with false so CombineLatest emits at once rather than waiting for both; for
 * example, articles true and covers false yield true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Search;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Models.Editions;

namespace DorleVan.ViewModels
{
    public sealed class SearchViewModel : ViewModelBase, ISearchViewModel
    {
        private readonly ISearchService _searchService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly long _editionId;

        /// <summary>
        /// Services left null are resolved from the Splat locator before Initialize runs, because
        /// the activation subscriptions call them.
        /// </summary>
        public SearchViewModel(
            long                  editionId = Edition.IdForAll,
            ISearchService        searchService          = null,
            IAppSettingsRepository appSettingsRepository = null,
            IScheduler            bindingScheduler       = null
        )
            : base(bindingScheduler)
        {
            _editionId             = editionId;
            _searchService         = searchService         ?? Locator.Current.GetService<ISearchService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();

            Initialize();
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitTabsProperty(disposables);

            InitIsTabsAllCapsProperty(disposables);

            HandleSearchQueries(disposables);
        }

        private void InitTabsProperty(CompositeDisposable disposables)
        {
            // Only the Categories and Issues tabs are kept, in the order the settings list them.
            // Null settings are skipped. A list with the same content as the current Tabs is
            // dropped, so no change is raised for an identical list.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings)
                .WhereNotNull()
                .Select(x => x.Tabs)
                .Select(x => x.Where(y => y == MainViewTab.Categories || y == MainViewTab.Issues).ToList())
                .Where(x => !x.SequenceEqualSafe(Tabs))
                .ToPropertyEx(this, x => x.Tabs, Tabs)
                .DisposeWith(disposables);
        }

        private void InitIsTabsAllCapsProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsKioskTabsAllCapsEnabled)
                .ToPropertyEx(this, x => x.IsTabsAllCaps)
                .DisposeWith(disposables);
        }

        private void HandleSearchQueries(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows whichever observable is currently assigned to
            // SearchQueries. Each query starts a search for this edition, and its emitted values
            // are not used here; progress is read through IsSearching instead.
            this.WhenAnyObservable(x => x.SearchQueries)
                .SelectMany(x => _searchService.Search(x, _editionId))
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        public void CancelSearch()
        {
            _searchService.Cancel();
        }

        public IList<MainViewTab> Tabs { [ObservableAsProperty] get; }

        /// <summary>
        /// The getter is private. Assigning a new observable switches the search subscription over
        /// to it.
        /// </summary>
        [Reactive] public IObservable<string> SearchQueries { private get; set; }

        /// <summary>
        /// The two streams are combined, so the value is true while either search runs.
        /// </summary>
        public IObservable<bool> IsSearching => _searchService.IsSearchingArticles.StartWith(false)
            .CombineLatest(_searchService.IsSearchingCovers.StartWith(false), (articles, covers) => articles || covers)
            .DistinctUntilChanged();

        public bool IsTabsAllCaps { [ObservableAsProperty] get; }
    }
}

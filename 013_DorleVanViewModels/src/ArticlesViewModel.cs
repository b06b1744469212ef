/*
 * Presents one category's articles in a view-model and triggers their page fetches. The
 * constructor resolves its services, builds three commands and then calls Initialize. OnStart
 * wires properties that derive progress, empty-state, filter and navigation state from the current
 * category, repository fetch flags and app settings. Each command reports failures through an
 * error snackbar and completes without an error. CurrentCategory changes re-run the page fetch
 * only when consecutive categories share a profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Articles;
using DorleVan.Models.Categories;
using DorleVan.Models.TORDENIA;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed partial class ArticlesViewModel : ViewModelBase, IArticlesViewModel
    {
        /// <summary>
        /// Every dependency is set once in the constructor, either from an argument or from the
        /// Splat service locator.
        /// </summary>
        private readonly IPMXDataService _tordeniaDataService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticleCategoriesRepository _categoriesRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _bindingScheduler;

        /// <summary>
        /// Any argument left null is resolved through Locator.Current. The base class receives the
        /// bindingScheduler argument exactly as passed, so it may get null even when
        /// _bindingScheduler is later resolved.
        /// </summary>
        public ArticlesViewModel(
            IPMXDataService tordeniaDataService = null,
            INavigationService navigationService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository  = null,
            IArticleCategoriesRepository categoriesRepository  = null,
            IArticlesRepository articlesRepository  = null,
            IScheduler mainScheduler = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Starts as true, so ShowsProgressIndicator is true from the first combined value.
            IsLoadingArticles = true;

            _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _categoriesRepository = categoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>();
            _articlesRepository = articlesRepository ?? Locator.Current.GetService<IArticlesRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            // The commands are created before Initialize runs, so anything Initialize starts can
            // already execute them.
            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            // The fetch result becomes a Unit signal. An error shows the snackbar and is then
            // swapped for Observables.Unit, so the command completes normally instead of faulting.
            // Results are delivered on _mainScheduler.
            FetchTORDENIADataCommand = ReactiveCommand.CreateFromObservable(() =>
                _tordeniaDataService.FetchData(_appSettingsRepository.ProfileSettings.Id)
                               .ToSignal()
                               .DoOnError(ShowErrorSnackbar)
                               .OnErrorResumeNext(Observables.Unit), null, _mainScheduler);

            // The category is read when the command executes, not when the command is created. A
            // fetch therefore uses whatever CurrentCategory holds at that moment.
            FetchArticlesPageOfCurrentCategoryCommand = ReactiveCommand.CreateFromObservable(() =>
                _articlesRepository.FetchArticlesPageOfCategory(CurrentCategory)
                                   .DoOnError(ShowErrorSnackbar)
                                   .OnErrorResumeNext(Observables.Unit), null, _mainScheduler);

            FetchNextArticlesPageCommand = ReactiveCommand.CreateFromObservable(() =>
                _articlesRepository.FetchNextArticlesPageOfCategory(CurrentCategory)
                                   .DoOnError(ShowErrorSnackbar)
                                   .OnErrorResumeNext(Observables.Unit), null, _mainScheduler);
        }

        /// <summary>
        /// The message is filled with the Articles data type and gets the exception as well. The
        /// returned task is not awaited.
        /// </summary>
        private void ShowErrorSnackbar(Exception e)
        {
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(TORDENIADataType.Articles), e);
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            // CurrentCategory is set up first because the fetch, filter and navigation pipelines
            // below observe it.
            InitCurrentCategoryProperty(disposables);
            InitFetchingOfCurrentCategoriesArticlesPage(disposables);
            InitArticlesProperty(disposables);
            InitShowsProgressIndicatorProperty(disposables);
            InitShowsNoArticlesAvailableTextProperty(disposables);
            InitShowsFilterFlapViewProperty(disposables);
            InitNavigationToArticleView(disposables);
        }

        /// <summary>
        /// CurrentCategory mirrors the repository's current-category stream and stops with the
        /// OnStart disposables.
        /// </summary>
        private void InitCurrentCategoryProperty(CompositeDisposable disposables)
        {
            _categoriesRepository.GetCurrentCategory()
                                 .ToPropertyEx(this, x => x.CurrentCategory)
                                 .DisposeWith(disposables);
        }

        private void InitFetchingOfCurrentCategoriesArticlesPage(CompositeDisposable disposables)
        {
            // Buffer(2, 1) pairs each non-null category with the one before it, so the first
            // category alone never fetches. For example, with A(profile 1), then B(profile 1),
            // then C(profile 2): the pair (A,B) fetches, and the pair (B,C) is skipped because the
            // profiles differ.
            this.WhenAnyValue(x => x.CurrentCategory)
                .WhereNotNull()
                .Buffer(2, 1)
                .Where(x => x[0].ProfileId == x[1].ProfileId)
                .SelectMany(_ => FetchArticlesPageOfCurrentCategoryCommand.Execute())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // The indicator is true while any of three flags is true: the local loading flag, a
            // profile-settings fetch or a repository fetch. Its current value is passed as the
            // initial value.
            this.WhenAnyValue(x => x.IsLoadingArticles)
                .CombineLatest(IsFetchingProfileSettings(), _articlesRepository.IsFetchingData, 
                                (isLoading, isFetching, isUpdating) => isLoading || isFetching || isUpdating)
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator, ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        private IObservable<bool> IsFetchingProfileSettings()
        {
            // Both the Basis and the ProfileSettings fetch types count as fetching profile
            // settings. DistinctUntilChanged drops repeated equal results.
            return _tordeniaDataService.CurrentFetchingDataType
                                  .Select(x => x == TORDENIADataType.Basis || x == TORDENIADataType.ProfileSettings)
                                  .DistinctUntilChanged();
        }

        private void InitShowsNoArticlesAvailableTextProperty(CompositeDisposable disposables)
        {
            // The text shows only when the article count is zero and no progress indicator is
            // visible. With zero articles while loading, the result is false. With zero articles
            // after loading, it is true.
            this.WhenAnyValue(x => x.Articles.Count).Select(x => x == 0)
                .CombineLatest(this.WhenAnyValue(x => x.ShowsProgressIndicator), (x, y) => x && !y)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.ShowsNoArticlesAvailableText)
                .DisposeWith(disposables);
        }

        private void InitShowsFilterFlapViewProperty(CompositeDisposable disposables)
        {
            var currentCategoriesObservable = this.WhenAnyValue(x => x.CurrentCategory).WhereNotNull();

            // The flap shows only when the category Id is not int.MinValue and hidden categories
            // are disabled. An Id of int.MinValue hides it whatever the setting says.
            currentCategoriesObservable
                                  .CombineLatest(_appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsHiddenCategoriesEnabled), Tuple.Create)
                                  .Select(x => x.Item1.Id != int.MinValue && !x.Item2)
                                  .SubscribeOn(_bindingScheduler)
                                  .ToPropertyEx(this, x => x.ShowsFilterFlapView)
                                  .DisposeWith(disposables);
        }

        private void InitNavigationToArticleView(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows whichever observable is currently assigned to
            // ClickedItemIndex. Each emitted index opens the carousel at that position.
            this.WhenAnyObservable(x => x.ClickedItemIndex)
                .SubscribeSafe(x => _navigationService.NavigateToArticlesCarouselView(x))
                .DisposeWith(disposables);
        }

        [Reactive] private bool IsLoadingArticles { get; set; }

        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty] public bool ShowsNoArticlesAvailableText { get; }

        [ObservableAsProperty] public bool ShowsFilterFlapView { get; }

        [ObservableAsProperty] public IList<Article> Articles { get; }

        [ObservableAsProperty] public ArticleCategory CurrentCategory { get; }

        /// <summary>
        /// Only the view assigns this property. Replacing it moves navigation over to the new
        /// observable.
        /// </summary>
        [Reactive] public IObservable<int> ClickedItemIndex { private get; set; }

        public ReactiveCommandBase<Unit, Unit> FetchArticlesPageOfCurrentCategoryCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchNextArticlesPageCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; private set; }
    }
}

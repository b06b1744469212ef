/*
 * Exposes the articles of the currently selected category to a view, together with flags for the
 * progress indicator, the empty-list text and the filter flap. The category selector's current
 * category drives everything: it feeds the CurrentCategory property, which in turn selects the
 * repository's article stream, triggers page fetches when the category changes within one profile,
 * and decides the filter flap. Three commands wrap repository and data-service fetches, each
 * showing an error snackbar and then completing normally instead of failing. Commands are built in
 * the constructor, and the reactive properties are wired in OnStart into one CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Genesis.Logging;
using Tuple = System.Tuple;

namespace DorleVan.Shared.ViewModels;

/// <summary>
/// Optional dependencies fall back to the Splat locator, so tests can inject their own while the
/// app resolves the registered services.
/// </summary>
public sealed class ArticlesViewModel : ViewModelBase, IArticlesViewModel
{
    #region Fields

    /// <summary>
    /// Supplies the current-category stream; this view model owns it and disposes it in Dispose.
    /// </summary>
    readonly IArticleCategorySelector _categorySelector;

    /// <summary>
    /// Used both to fetch profile data and, via CurrentFetchingDataType, to feed the progress
    /// indicator.
    /// </summary>
    readonly IPMXDataService _tordeniaDataService;

    readonly INavigationService _navigationService;

    readonly IUserInteractionService _userInteractionService;

    readonly IAppSettingsRepository _appSettingsRepository;

    readonly IArticlesRepository _articlesRepository;

    /// <summary>
    /// Output scheduler for all three commands and the scheduler on which the empty-list flag is
    /// observed.
    /// </summary>
    readonly IScheduler _mainScheduler;

    #endregion


    #region Properties

    /// <summary>
    /// Starts true in the constructor and turns false on the first list the repository delivers, so
    /// the spinner covers the initial load.
    /// </summary>
    [Reactive]
    bool IsLoadingArticles { get; set; }

    /// <summary>
    /// Set by the view; WhenAnyObservable follows whichever observable is assigned last, so
    /// reassigning it replaces the click source.
    /// </summary>
    [Reactive]
    public IObservable<int> ClickedItemIndex { private get; set; }

    /// <summary>
    /// True while articles are loading, profile settings are fetching, or the repository reports it
    /// is fetching.
    /// </summary>
    [ObservableAsProperty]
    public bool ShowsProgressIndicator { get; }

    /// <summary>
    /// True only when the list is empty and no progress indicator is shown, so the text never
    /// flashes during a load.
    /// </summary>
    [ObservableAsProperty]
    public bool ShowsNoArticlesAvailableText { get; }

    /// <summary>
    /// Hidden for a category whose Id is int.MinValue and whenever hidden categories are enabled in
    /// the branding settings.
    /// </summary>
    [ObservableAsProperty]
    public bool ShowsFilterFlapView { get; }

    /// <summary>
    /// Starts as an empty list, not null, so bindings on Articles.Count have a value before the
    /// repository answers.
    /// </summary>
    [ObservableAsProperty]
    public IList<Article> Articles { get; }

    /// <summary>
    /// Backed by the category selector's stream; the fetch, article and filter-flap pipelines all
    /// key off it.
    /// </summary>
    [ObservableAsProperty]
    public ArticleCategory CurrentCategory { get; }

    #endregion


    #region Commands

    /// <summary>
    /// Reloads the current category's article page; fired by the category-change pipeline.
    /// </summary>
    public ReactiveCommandBase<Unit, Unit> FetchArticlesPageOfCurrentCategoryCommand { get; private set; }

    /// <summary>
    /// Loads the following page of the current category, for paging as the user scrolls.
    /// </summary>
    public ReactiveCommandBase<Unit, Unit> FetchNextArticlesPageCommand { get; private set; }

    public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; private set; }

    #endregion


    #region Constructors

    /// <summary>
    /// categorySelector has no fallback and must be supplied; bindingScheduler goes to the base
    /// class, which the pipelines then use as _bindingScheduler.
    /// </summary>
    public ArticlesViewModel(IArticleCategorySelector categorySelector,
                             IPMXDataService tordeniaDataService = null,
                             INavigationService navigationService = null,
                             IUserInteractionService userInteractionService = null,
                             IAppSettingsRepository appSettingsRepository = null,
                             IArticlesRepository articlesRepository = null,
						  	 IScheduler mainScheduler = null,
							 IScheduler bindingScheduler = null) : base(bindingScheduler)
    {
        // Set before any pipeline exists, so the first progress-indicator value already counts the
        // pending load.
        IsLoadingArticles = true;

        _categorySelector = categorySelector;
        _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
        _articlesRepository = articlesRepository ?? Locator.Current.GetService<IArticlesRepository>();
        // Only the main scheduler is taken from ISchedulerService; the binding scheduler is
        // handled by the base.
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

        // Commands must exist before the OnStart pipelines run, since the category-change pipeline
        // executes one of them.
        InitCommands();

        Initialize();
    }

    #endregion


    #region Methods

    void InitCommands()
    {
        // The profile Id is read inside the lambda, so each execution uses the profile current at
        // that moment. A failure shows the snackbar and is replaced by a single Unit, so the
        // command completes instead of erroring. The null argument leaves canExecute at its
        // default.
        FetchTORDENIADataCommand = ReactiveCommand.CreateFromObservable(() => _tordeniaDataService
                                                                        .FetchData(_appSettingsRepository.ProfileSettings.Id)
                                                                        .ToSignal()
                                                                        .DoOnError(ShowErrorSnackbar)
                                                                        .OnErrorResumeNext(Observables.Unit), 
                                                                   null, _mainScheduler);

        // CurrentCategory is read when the command executes, not when it is created, so the fetch
        // always targets the category current at that moment.
        FetchArticlesPageOfCurrentCategoryCommand = ReactiveCommand.CreateFromObservable(() => _articlesRepository
                                                                                           .FetchArticlesPageOfCategory(
                                                                                               CurrentCategory

                                                                                           )
                                                                                           .DoOnError(ShowErrorSnackbar)
                                                                                           .OnErrorResumeNext(Observables.Unit), 
                                                                   null, _mainScheduler);

        // Same error handling as the other commands: snackbar, then a Unit in place of the
        // failure.
        FetchNextArticlesPageCommand = ReactiveCommand.CreateFromObservable(() => _articlesRepository
                                                                               .FetchNextArticlesPageOfCategory(CurrentCategory)
                                                                               .DoOnError(ShowErrorSnackbar)
                                                                               .OnErrorResumeNext(Observables.Unit), 
                                                                            null, _mainScheduler);
    }

    /// <summary>
    /// Shared by all three commands; the message is always parameterised with the Articles data
    /// type, and the returned value is not awaited.
    /// </summary>
    void ShowErrorSnackbar(Exception e) => _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed
                                                                         .WithParams(TORDENIADataType.Articles),
                                                    e);

    /// <summary>
    /// Order matters: CurrentCategory is wired first because the later pipelines watch it, and the
    /// empty-text flag comes after the progress flag it combines with.
    /// </summary>
    protected override void OnStart(CompositeDisposable disposables)
    {
        InitCurrentCategoryProperty(disposables);

        InitFetchingOfCurrentCategoriesArticlesPage(disposables);

        InitArticlesProperty(disposables);

        InitShowsProgressIndicatorProperty(disposables);

        InitShowsNoArticlesAvailableTextProperty(disposables);

        InitShowsFilterFlapViewProperty(disposables);

        InitNavigationToArticleView(disposables);
    }

    /// <summary>
    /// Turns the selector's stream into the CurrentCategory property, disposed with the others.
    /// </summary>
    void InitCurrentCategoryProperty(CompositeDisposable disposables) => _categorySelector
                                                                       .GetCurrentCategory()
                                                                       .ToPropertyEx(this, x => x.CurrentCategory)
                                                                       .DisposeWith(disposables);

    /// <summary>
    /// Buffer(2, 1) pairs each non-null category with the previous one, so the first category alone
    /// triggers no fetch. A fetch runs only when both categories of the pair share a ProfileId:
    /// category A then B of profile 1 fetches, while B of profile 1 then C of profile 2 does not.
    /// </summary>
    void InitFetchingOfCurrentCategoriesArticlesPage(CompositeDisposable disposables) => this.WhenAnyValue(x => x.CurrentCategory)
                                                                                            .WhereNotNull()
                                                                                            .Buffer(2, 1)
                                                                                            .Where(
                                                                                                x => x[0].ProfileId ==
                                                                                                     x[1].ProfileId)
                                                                                            .SelectMany(
                                                                                                _ => FetchArticlesPageOfCurrentCategoryCommand
                                                                                                   .Execute())
                                                                                            .SubscribeSafe()
                                                                                            .DisposeWith(disposables);

    /// <summary>
    /// Switch drops the previous category's article stream on each category change, so late lists
    /// from an old category never arrive. The filter passes empty lists, any list while Articles is
    /// null, and lists differing element by element from the current one; a repeat of the current
    /// non-empty list, such as [a, b] after [a, b], is suppressed. IsLoadingArticles is cleared
    /// before the filter, so even a suppressed list ends the loading state.
    /// </summary>
    void InitArticlesProperty(CompositeDisposable disposables) => this.WhenAnyValue(x => x.CurrentCategory)
                                                                      .WhereNotNull()
                                                                      .Select(_articlesRepository.GetArticlesOfCategory)
                                                                      .Switch()
                                                                      .Do(_ => IsLoadingArticles = false)
                                                                      .Where(
                                                                          x => x is not null &&
                                                                               (!x.Any() || Articles is null ||
                                                                                !x.SequenceEqual(Articles)))
                                                                      .ObserveOn(_bindingScheduler)
                                                                      .ToPropertyEx(this, x => x.Articles, Articles ?? [])
                                                                      .DisposeWith(disposables);

    /// <summary>
    /// CombineLatest emits only after all three sources have produced a value, so the property
    /// keeps its initial value until then.
    /// </summary>
    void InitShowsProgressIndicatorProperty(CompositeDisposable disposables) => this.WhenAnyValue(x => x.IsLoadingArticles)
                                                                                    .CombineLatest(
                                                                                        IsFetchingProfileSettings(),
                                                                                        _articlesRepository.IsFetchingData,
                                                                                        (isLoading, isFetching, isUpdating) =>
                                                                                            isLoading || isFetching ||
                                                                                            isUpdating)
                                                                                    .SubscribeOn(_bindingScheduler)
                                                                                    .ToPropertyEx(
                                                                                        this,
                                                                                        x => x.ShowsProgressIndicator,
                                                                                        initialValue: ShowsProgressIndicator)
                                                                                    .DisposeWith(disposables);

    /// <summary>
    /// True while profile data (all profiles or a single one) is being fetched;
    /// DistinctUntilChanged suppresses repeated values from consecutive data types that map to the
    /// same flag.
    /// </summary>
    IObservable<bool> IsFetchingProfileSettings() => _tordeniaDataService
                                                    .CurrentFetchingDataType
                                                    .Select(x => x switch
                                                    {
                                                        TORDENIADataType.AllProfiles => true,
                                                        TORDENIADataType.Profile => true,
                                                        _ => false
                                                    })
                                                    .DistinctUntilChanged();

/// <summary>
/// Watches Articles.Count, so a new list with the same count emits nothing new. With Count 0 and no
/// progress indicator the result is true; with Count 0 while loading it is false.
/// </summary>
void InitShowsNoArticlesAvailableTextProperty(CompositeDisposable disposables) => this.WhenAnyValue(x => x
                                                                                                      .Articles
                                                                                                      .Count)
                                                                                      .Select(x => x == 0)
                                                                                      .CombineLatest(
                                                                                          this.WhenAnyValue(
                                                                                              x =>
                                                                                                  x
                                                                                                      .ShowsProgressIndicator),
                                                                                          (x, y) => x && !y)
                                                                                      .ObserveOn(_mainScheduler)
                                                                                      .ToPropertyEx(
                                                                                          this,
                                                                                          x => x
                                                                                              .ShowsNoArticlesAvailableText)
                                                                                      .DisposeWith(disposables);

    /// <summary>
    /// Pairs each non-null category with the hidden-categories flag; either input changing
    /// re-evaluates the flap.
    /// </summary>
    void InitShowsFilterFlapViewProperty(CompositeDisposable disposables) => this.WhenAnyValue(x => x.CurrentCategory)
                                                                                 .WhereNotNull()
                                                                                 .CombineLatest(
                                                                                     _appSettingsRepository
                                                                                        .WhenAnyValue(
                                                                                            x =>
                                                                                                x.BrandingSettings
                                                                                                 .IsHiddenCategoriesEnabled),
                                                                                     Tuple.Create)
                                                                                 .Select(x => x.Item1.Id != int.MinValue && !x.Item2)
                                                                                 .SubscribeOn(_bindingScheduler)
                                                                                 .ToPropertyEx(
                                                                                     this,
                                                                                     x => x.ShowsFilterFlapView)
                                                                                 .DisposeWith(disposables);

    /// <summary>
    /// Each clicked index navigates with CurrentCategory.Id read at click time, so the carousel
    /// opens on the category shown when the click happened.
    /// </summary>
    void InitNavigationToArticleView(CompositeDisposable disposables) => this.WhenAnyObservable(x => x.ClickedItemIndex)
                                                                             .SubscribeSafe(x => _navigationService	
                                                                                               .NavigateToArticlesCarouselView(x, CurrentCategory.Id))                          
                                                                             .DisposeWith(disposables);

    /// <summary>
    /// The category selector goes with the view model, so a rebuilt page's selector takes over its
    /// tab signals.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _categorySelector.Dispose();
    }

    #endregion
}

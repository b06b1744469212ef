/*
 * Runs article and cover searches for a query and publishes their results and busy state as
 * observables. A call to Search first cancels any running search, then runs the covers command for
 * an edition search, or both the articles and covers commands otherwise. Each command wraps its
 * query in a deferred pipeline that starts on the task-pool scheduler, persists server results on
 * the realm scheduler and delivers output on the main scheduler. Cover search reads from the
 * server or from stored widgets depending on a profile setting. The shared cancel subject ends
 * every pipeline that is running when it fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Search;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Localization;
using DorleVan.Models.Analytics;
using DorleVan.Models.Covers;
using DorleVan.Models.Search;
using DorleVan.Models.Editions;

namespace DorleVan.Services.Search
{
    public class SearchService : ReactiveObject, ISearchService
    {
        /// <summary>
        /// Holds only the subscription that feeds ContentLanguage; Dispose releases it.
        /// </summary>
        readonly CompositeDisposable _disposables = new CompositeDisposable();

        readonly IAnalyticsService _analyticsService;
        readonly IPMXEndpointsService _tordeniaEndpointsService;
        readonly IUserInteractionService _userInteractionService;
        readonly IAppSettingsRepository _appSettingsRepository;
        readonly IArticlesRepository _articlesRepository;
        readonly ICoversRepository _coversRepository;
        readonly IPagesRepository _pagesRepository;
        readonly IUserSettingsRepository _userSettingsRepository;
        readonly IWidgetsRepository _widgetsRepository;

        /// <summary>
        /// The realm scheduler is where repository writes run, the task-pool scheduler is where
        /// command work is subscribed, and the main scheduler is where command results are
        /// delivered.
        /// </summary>
        readonly IScheduler _realmScheduler;
        readonly IScheduler _taskPoolScheduler;
        readonly IScheduler _mainScheduler;

        /// <summary>
        /// Fired by Cancel; each command pipeline applies TakeUntil to it, so one signal completes
        /// every search in flight.
        /// </summary>
        readonly ISubject<Unit> _cancelSubject;
        /// <summary>
        /// Created in InitCommands during construction, so they are never null once the constructor
        /// returns.
        /// </summary>
        ReactiveCommand<SearchArgs, IList<SearchResult>> _searchArticlesCommand;
        ReactiveCommand<SearchArgs, IList<SearchResult>> _searchCoversCommand;
        ObservableAsPropertyHelper<string> _contentLanguage;

        public SearchService(IAnalyticsService analyticsService,
                             IPMXEndpointsService tordeniaEndpointsService,
                             IUserInteractionService userInteractionService,
                             IAppSettingsRepository appSettingsRepository,
                             IArticlesRepository articlesRepository,
                             ICoversRepository coversRepository,
                             IPagesRepository pagesRepository,
                             IUserSettingsRepository userSettingsRepository,
                             IWidgetsRepository widgetsRepository,
                             IScheduler realmScheduler,
                             IScheduler taskPoolScheduler,
                             IScheduler mainScheduler)
        {
            _analyticsService = analyticsService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _userInteractionService = userInteractionService;
            _appSettingsRepository = appSettingsRepository;
            _articlesRepository = articlesRepository;
            _coversRepository = coversRepository;
            _pagesRepository = pagesRepository;
            _userSettingsRepository = userSettingsRepository;
            _widgetsRepository = widgetsRepository;

            _realmScheduler = realmScheduler;
            _taskPoolScheduler = taskPoolScheduler;
            _mainScheduler = mainScheduler;

            _cancelSubject = new Subject<Unit>();

            // Commands are built before InitProperties, which is fine because ContentLanguage is
            // only read when a command executes.
            InitCommands();
            InitProperties();
        }

        void InitCommands()
        {
            InitSearchArticlesCommand();
            InitSearchCoversCommand();
        }

        void InitSearchArticlesCommand()
        {
            // Defer builds the pipeline anew on each Execute, so TakeUntil subscribes to the
            // cancel subject at that moment and a Cancel issued before this execution does not end
            // it. Errors first raise the no-network snackbar and then reach CatchAndLogException.
            _searchArticlesCommand = ReactiveCommand.CreateFromObservable((SearchArgs x) =>
                                                                             Observable.Defer(() =>
                                                                                             GetArticleSearchResults(x)
                                                                                                .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(
                                                                                                                         Translations.error_no_network_for_filtered_search,
                                                                                                                         e))
                                                                                                .CatchAndLogException()
                                                                                                .TakeUntil(_cancelSubject))
                                                                                       .SubscribeOn(_taskPoolScheduler),
                                                                         outputScheduler: _mainScheduler);
        }

        IObservable<IList<SearchResult>> GetArticleSearchResults(SearchArgs args)
        {
            // ObserveOn moves work to the realm scheduler before PersistArticles runs. Each
            // article is then expanded into one SearchResult per hit in its SearchResults; for
            // example, two articles with three and one hits give a list of four results.
            return _tordeniaEndpointsService.GetArticleSearchResults(args, ContentLanguage)
                                       .Select(x => x.Articles)
                                       .ObserveOn(_realmScheduler)
                                       .Do(x => _articlesRepository.PersistArticles(x.ToArray()))
                                       .Select(x => x.SelectMany(article => article.SearchResults.Select(s => SearchResult.Create(s,
                                                                                                                                  article,
                                                                                                                                  args.Query)))
                                                     .ToList());
        }

        void InitSearchCoversCommand()
        {
            _searchCoversCommand = ReactiveCommand.CreateFromObservable((SearchArgs x) =>
                                                                           Observable.Defer(() => GetCoverSearchResults(x)
                                                                                                 .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(
                                                                                                                          Translations.error_no_network_for_filtered_search,
                                                                                                                          e))
                                                                                                 .CatchAndLogException()
                                                                                                 .TakeUntil(_cancelSubject))
                                                                                     .SubscribeOn(_taskPoolScheduler),
                                                                   outputScheduler: _mainScheduler);
        }

        IObservable<IList<SearchResult>> GetCoverSearchResults(SearchArgs args)
        {
            // Tracking happens inside the deferred pipeline, so it runs once per command
            // execution, on the task-pool scheduler.
            TrackSearchAnalyticsEvent(args);

            // An edition search looks only inside the stored widgets of that edition; any other
            // search covers all editions.
            return args.IsEditionSearch ? GetDiskCoverSearchResultsOfEdition(args) : GetAllCoverSearchResults(args);
        }

        void TrackSearchAnalyticsEvent(SearchArgs args)
        {
            _analyticsService.TrackEvent(args.IsEditionSearch
                                             ? AnalyticsEvents.ReaderSearch(args.Query, args.EditionId)
                                             : AnalyticsEvents.KioskSearch(args.Query));
        }

        IObservable<IList<SearchResult>> GetDiskCoverSearchResultsOfEdition(SearchArgs args)
        {
            // FirstAsync takes only the first cover the repository emits, and that cover is passed
            // on to the overload below so it can be attached to every result.
            return _coversRepository.GetCover(args.EditionId)
                                    .FirstAsync()
                                    .SelectMany(x => GetDiskCoverSearchResultsOfEdition(args,
                                                                                        x));
        }

        IObservable<IList<SearchResult>> GetDiskCoverSearchResultsOfEdition(SearchArgs args,
                                                                            Cover     cover)
        {
            // Takes the first non-null list of widgets of type "text" and handles each widget
            // separately. The HTML-stripped content is matched by lowercasing both sides and
            // checking for a substring, so the query "Tax" matches both "tax rates" and "Syntax".
            // Each match looks up its page and produces one result. ToList emits a single list
            // only after every page lookup has completed, and it emits an empty list when nothing
            // matches.
            return _widgetsRepository.GetWidgets(args.EditionId, new[] { "text" })
                                     .WhereNotNull()
                                     .FirstAsync()
                                     .Iterate()
                                     .SelectMany(textWidget => Observable.Return(textWidget.Content.StripHTML())
                                                                         .Where(text => text.ToLower().Contains(args.Query.ToLower()))
                                                                         .SelectMany(text => _pagesRepository.GetPage(textWidget.PageId)
                                                                                                             .Select(page => SearchResult.Create(textWidget.Id,
                                                                                                                                                 page,
                                                                                                                                                 text,
                                                                                                                                                 args.Query,
                                                                                                                                                 cover))))
                                     .ToList();
        }

        IObservable<IList<SearchResult>> GetAllCoverSearchResults(SearchArgs args)
        {
            // The setting is read on every call, so changing it affects the next search without
            // rebuilding the commands.
            return _appSettingsRepository.ProfileSettings.IsOnlineSearchEnabled
                       ? GetAllCoverSearchResultsFromServer(args)
                       : GetAllCoverSearchResultsFromDisk(args);
        }

        IObservable<IList<SearchResult>> GetAllCoverSearchResultsFromServer(SearchArgs args)
        {
            // Mirrors the article pipeline: results are persisted on the realm scheduler, then
            // flattened into one SearchResult per hit. The disk search is passed to
            // CatchAndLogException as its argument; that argument is built here, but because its
            // body is deferred, no repository read happens until it is subscribed.
            return _tordeniaEndpointsService.GetCoverSearchResults(args, ContentLanguage)
                                       .Select(x => x.Covers)
                                       .ObserveOn(_realmScheduler)
                                       .Do(x => _coversRepository.PersistCovers(x.ToArray()))
                                       .Select(x => x.SelectMany(cover => cover.SearchResults.Select(s => SearchResult.Create(s,
                                                                                                                               cover,
                                                                                                                               args.Query)))
                                                     .ToList())
                                       .CatchAndLogException(GetAllCoverSearchResultsFromDisk(args));
        }

        IObservable<IList<SearchResult>> GetAllCoverSearchResultsFromDisk(SearchArgs args)
        {
            // Runs the per-edition disk search for every stored cover, giving each one SearchArgs
            // built from the original query and that cover's Id. SelectMany merges these searches,
            // so the order of lists in the result follows the order in which they complete, not
            // the order of the covers. Aggregate appends each list and emits the combined list
            // once every per-cover search has completed.
            return Observable.Defer(() => _coversRepository.GetAllCovers()
                                                           .FirstAsync()
                                                           .Iterate()
                                                           .SelectMany(x => GetDiskCoverSearchResultsOfEdition(new SearchArgs(args.Query,
                                                                                                                              x.Id),
                                                                                                                       x))
                                                           .Aggregate(new List<SearchResult>(),
                                                                      (acc,
                                                                       cur) =>
                                                                      {
                                                                          acc.AddRange(cur);

                                                                          return acc;
                                                                      }));
        }

        void InitProperties()
        {
            // ToProperty keeps ContentLanguage at the latest language the repository has emitted,
            // and server searches read that value when they run.
            _userSettingsRepository.GetContentLanguage()
                                   .ToProperty(this,
                                               nameof(ContentLanguage),
                                               out _contentLanguage)
                                   .DisposeWith(_disposables);
        }

        /// <summary>
        /// Reads the cached value synchronously, so a search uses whatever language was last
        /// emitted, or the default value if the repository has emitted nothing yet.
        /// </summary>
        string ContentLanguage => _contentLanguage.Value;

        #region ISearchService implementation

        /// <summary>
        /// Edition.IdForAll is the default, which makes the search span all editions rather than a
        /// single one.
        /// </summary>
        public IObservable<Unit> Search(string query,
                                        long   editionId = Edition.IdForAll)
        {
            // Ends any running executions of both commands before the new ones start, so results
            // from an older query do not arrive after results from this one.
            Cancel();

            var args = new SearchArgs(query,
                                      editionId);

            // An edition search runs only the covers command. Any other search starts both
            // commands and merges them into one signal, so the caller is signalled by both
            // searches rather than by the first one to finish.
            return args.IsEditionSearch
                       ? _searchCoversCommand.Execute(args)
                                             .ToSignal()
                       : _searchArticlesCommand.Execute(args)
                                               .MergeToSignal(_searchCoversCommand.Execute(args));
        }

        public void Cancel()
        {
            // Has no effect on executions started after this call, because each execution
            // subscribes to the subject only when it starts.
            _cancelSubject.OnNext(Unit.Default);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// Emits each result list produced by an execution of the command, on the main scheduler;
        /// an execution that is cancelled produces no list.
        /// </summary>
        public IObservable<IList<SearchResult>> ArticleSearchResults => _searchArticlesCommand.AsObservable();
        public IObservable<IList<SearchResult>> CoverSearchResults => _searchCoversCommand.AsObservable();

        /// <summary>
        /// Emits true while an execution of the command is running and false once it completes,
        /// including when Cancel ends it.
        /// </summary>
        public IObservable<bool> IsSearchingArticles => _searchArticlesCommand.IsExecuting;
        public IObservable<bool> IsSearchingCovers => _searchCoversCommand.IsExecuting;

        #endregion
    }
}

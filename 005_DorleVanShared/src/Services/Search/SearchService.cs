/*
 * Runs article and cover searches as two ReactiveCommands and exposes their results and busy state
 * as observables. Search first cancels any running search. A search within one edition runs only
 * the cover command; a search across all editions runs both commands. Server results are persisted
 * on the realm scheduler before being mapped to SearchResult lists. Cover search can also scan
 * stored text widgets on disk, either by setting or as a fallback when the server fails. The
 * content language sent to the server is held in a ReactiveUI property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.TORDENIA;

using DorleVan.Shared.Services.UserInteraction;

using ReactiveUI;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.Services.Search
{
    public class SearchService : ReactiveObject, ISearchService, IDisposable {

        private readonly CompositeDisposable _disposables;


        private readonly IAnalyticsService _analyticsService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;

        private readonly IUserInteractionService _userInteractionService;

        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IArticlesRepository _articlesRepository;
        private readonly ICoversRepository _coversRepository;
        private readonly IPagesRepository _pagesRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IWidgetsRepository _widgetsRepository;

        private readonly IScheduler _realmScheduler;
        private readonly IScheduler _taskPoolScheduler;
        private readonly IScheduler _mainScheduler;

        private ReactiveCommand<SearchArgs, IList<SearchResult>> _searchArticlesCommand;
        private ReactiveCommand<SearchArgs, IList<SearchResult>> _searchCoversCommand;

        /// <summary>
        /// Each OnNext completes every in-flight command pipeline through TakeUntil, so results
        /// from a superseded query stop arriving.
        /// </summary>
        private readonly ISubject<Unit> _cancelSubject;

        private ObservableAsPropertyHelper <string?> _contentLanguage;

        /// <summary>
        /// Stays null until the user settings repository emits a language, and is read only when a
        /// server request is built.
        /// </summary>
        private string? ContentLanguage => _contentLanguage.Value;

        public SearchService(
            IAnalyticsService analyticsService,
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
            IScheduler mainScheduler
        ) {
            _disposables = new CompositeDisposable();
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

            InitCommands();
            InitProperties();
        }
        
        private void InitCommands() {
            InitSearchArticlesCommand();
            InitSearchCoversCommand();
        }

        private void InitSearchArticlesCommand() {
            // Defer builds a fresh pipeline on every execution. A failure shows the error snackbar
            // before CatchAndLogException handles it. The null canExecute leaves the command
            // always executable, and the main scheduler as output scheduler delivers results and
            // IsExecuting there.
            _searchArticlesCommand = ReactiveCommand.CreateFromObservable(
                (SearchArgs x) => Observable.Defer(() => GetArticleSearchResults(x)
                    .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_no_network_for_filtered_search, e))
                    .CatchAndLogException()
                    .TakeUntil(_cancelSubject)).SubscribeOn(_taskPoolScheduler),
                null,
                _mainScheduler
            );
        }

        /// <summary>
        /// Results are sorted newest first, with ties broken by Id, and then flattened so one
        /// article can give several results. For example, article A, published later with two hits,
        /// and article B with one hit give A1, A2, B1.
        /// </summary>
        private IObservable<IList<SearchResult>> GetArticleSearchResults(SearchArgs args) {
            return _tordeniaEndpointsService
                .GetArticleSearchResults(args, ContentLanguage)
                .Select(x => x.Articles)
                .ObserveOn(_realmScheduler)
                .Do(x => _articlesRepository.PersistArticles(x.ToArray()))
                .Select(x => x
                    .OrderByDescending(y => y.PublishedAt)
                    .ThenBy(y => y.Id)
                    .SelectMany(article => article.SearchResults.Select(s => SearchResult.Create(s, article, args.Query)))
                    .ToList()
                );
        }

        private void InitSearchCoversCommand() {
            _searchCoversCommand = ReactiveCommand.CreateFromObservable(
                (SearchArgs x) => Observable.Defer(() => GetCoverSearchResults(x)
                    .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_no_network_for_filtered_search, e))
                    .CatchAndLogException()
                    .TakeUntil(_cancelSubject)).SubscribeOn(_taskPoolScheduler),
                null,
                _mainScheduler
            );
        }

        private IObservable<IList<SearchResult>> GetCoverSearchResults(SearchArgs args) {
            // This runs when the deferred pipeline is built, so each execution of the cover
            // command logs one analytics event.
            TrackSearchAnalyticsEvent(args);

            return args.IsEditionSearch
                ? GetDiskCoverSearchResultsOfEdition(args)
                : GetAllCoverSearchResults(args);
        }

        private void TrackSearchAnalyticsEvent(SearchArgs args) {
            _analyticsService.TrackEvent(
                args.IsEditionSearch
                    ? AnalyticsEvents.ReaderSearch(args.Query, args.EditionId)
                    : AnalyticsEvents.KioskSearch(args.Query)
            );
        }

        private IObservable<IList<SearchResult>> GetDiskCoverSearchResultsOfEdition(SearchArgs args) {
            // FirstAsync takes only the cover's current value rather than following later changes.
            return _coversRepository.GetCover(args.EditionId).FirstAsync().SelectMany(
                x => GetDiskCoverSearchResultsOfEdition(args, x)
            );
        }

        private IObservable<IList<SearchResult>> GetDiskCoverSearchResultsOfEdition(SearchArgs args, Cover cover) {
            // Takes the first non-null list of "text" widgets for the edition and tests each one
            // separately. The HTML-stripped content and the query are both lowercased, so matching
            // ignores case. Widgets without a match give nothing; matching ones are paired with
            // their page and the cover, and ToList gathers them into one list.
            return _widgetsRepository
                .GetWidgets(args.EditionId, "text")
                .WhereNotNull().FirstAsync().Iterate()
                .SelectMany(textWidget => Observable
                    .Return(textWidget.Content.StripHTML())
                    .Where(text => text.ToLower().Contains(args.Query.ToLower()))
                    .SelectMany(text => _pagesRepository.GetPage(textWidget.PageId)
                        .Select(page => SearchResult.Create(
                            textWidget.Id,
                            page,
                            text,
                            args.Query,
                            cover
                        ))
                    )
                )
                .ToList();
        }

        private IObservable<IList<SearchResult>> GetAllCoverSearchResults(SearchArgs args) {
            // The setting is read each time a cover search is built, so changing it affects the
            // next search.
            return _appSettingsRepository.ProfileSettings.IsOnlineSearchEnabled
                ? GetAllCoverSearchResultsFromServer(args)
                : GetAllCoverSearchResultsFromDisk(args);
        }

        private IObservable<IList<SearchResult>> GetAllCoverSearchResultsFromServer(SearchArgs args) {
            // This follows the article search, except the covers are persisted and results keep
            // the server's order, with no sorting.
            return _tordeniaEndpointsService
                .GetCoverSearchResults(args, ContentLanguage) 
                .Select(x => x.Covers)
                .ObserveOn(_realmScheduler)
                .Do(x => _coversRepository.PersistCovers(x.ToArray()))
                .Select(x => x.SelectMany(cover =>
                    cover.SearchResults.Select(s =>
                        SearchResult.Create(s, cover, args.Query)
                    )
                ).ToList())
                .CatchAndLogException(GetAllCoverSearchResultsFromDisk(args)); // fallback: if the server search fails, search the disk 
        }
        
        private IObservable<IList<SearchResult>> GetAllCoverSearchResultsFromDisk(SearchArgs args) {
            // Defer matters because the server path builds this observable eagerly as its fallback
            // argument; the disk scan starts only if the fallback is actually subscribed. Each
            // cover is searched with arguments carrying its own Id, and Aggregate joins the
            // per-cover lists into one list. That list is emitted once every cover has finished,
            // and no covers gives an empty list.
            return Observable.Defer(() => _coversRepository
                .GetAllCovers()
                .FirstAsync()
                .Iterate()
                .SelectMany(x => GetDiskCoverSearchResultsOfEdition(new SearchArgs(args.Query, x.Id), x))
                .Aggregate(new List<SearchResult>(), (acc, cur) => {
                    acc.AddRange(cur);
                    return acc;
                })
            );
        }

        private void InitProperties() {
            // The subscription is added to _disposables so that Dispose ends it.
            _userSettingsRepository
                .GetContentLanguage()
                .ToProperty(this, x => x.ContentLanguage, out _contentLanguage)
                .DisposeWith(_disposables);
        }

        public IObservable<Unit> Search(string query, long editionId = Edition.IdForAll) {
            // Cancelling first stops a slower earlier search from emitting after the new one
            // starts.
            Cancel();

            var args = new SearchArgs(query, editionId);

            // An edition search signals when the cover command finishes. A search across all
            // editions merges both commands into one Unit stream.
            return args.IsEditionSearch
                ? _searchCoversCommand.Execute(args).ToSignal()
                : _searchArticlesCommand.Execute(args).MergeToSignal(_searchCoversCommand.Execute(args));
        }

        public void Cancel() {
            _cancelSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// These emit each execution's result list on the main scheduler; a cancelled or failed
        /// execution adds no list.
        /// </summary>
        public IObservable<IList<SearchResult>> ArticleSearchResults => _searchArticlesCommand.AsObservable();
        public IObservable<IList<SearchResult>> CoverSearchResults => _searchCoversCommand.AsObservable();

        public IObservable<bool> IsSearchingArticles => _searchArticlesCommand.IsExecuting;
        public IObservable<bool> IsSearchingCovers => _searchCoversCommand.IsExecuting;

        public void Dispose() => _disposables.Dispose();
    }
}

/*
 * Keeps a live list of every Edition stored in a Realm database and exposes single editions'
 * values as observables, writes edition fields inside Realm transactions, and fetches editions
 * from a remote endpoints service. Each read and write path starts from GetFirstEdition, which
 * waits until the CurrentEditions property holds the requested id and then hands that edition over
 * on the realm scheduler. Getters prepend the current value with StartWith, so subscribers receive
 * the present state before any change notifications. Server updates persist the downloaded
 * edition, keep the reader's page position from the cached copy and delete files of resources that
 * were removed or changed.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using Realms;
using System.Collections.Specialized;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using Encoding = System.Text.Encoding;
using Flurl.Http;
using Genesis.Logging;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.TORDENIA;

namespace DorleVan.Shared.Repositories;

public class EditionsRepository : ReactiveObject, IEditionsRepository
{
    private readonly CompositeDisposable _disposables;
    private readonly RealmProvider _realmProvider;
    private readonly IFileService _fileService;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IScheduler _realmScheduler;
    private readonly ILogger _logger;

    #region Properties

    /// <summary>
    /// Filled by the Realm query set up in InitCurrentEditionsProperty; it stays null until that
    /// query first emits, which is why GetFirstEdition filters with WhereNotNull.
    /// </summary>
    [ObservableAsProperty]
    private IList<Edition> CurrentEditions { get; }

    #endregion

    #region Constructors

    public EditionsRepository(RealmProvider realmProvider, IFileService fileService,IPMXEndpointsService tordeniaEndpointsService, IScheduler realmScheduler, ILogger logger)
    {
        _realmProvider = realmProvider;
        _fileService = fileService;
        _tordeniaEndpointsService = tordeniaEndpointsService;
        _realmScheduler = realmScheduler;
        _logger = logger;
        
        _disposables = new CompositeDisposable();
        
        // Must run after _realmScheduler and _disposables are assigned, because the subscription
        // uses both.
        InitCurrentEditionsProperty();
    }

    private void InitCurrentEditionsProperty()
    {
        // Defer postpones opening the realm until subscription, and SubscribeOn makes that
        // subscription happen on _realmScheduler, so the query's realm belongs to that scheduler
        // rather than the constructing thread.
        Observable.Defer(() => _realmProvider.Invoke().All<Edition>().AsObservable())
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.CurrentEditions)
            .DisposeWith(_disposables);
    }

    #endregion

    #region Adding / Updating / Deleting

    /// <summary>
    /// Out-of-range indexes fall back to 0: with 5 pages, -1 or 5 become 0 while 3 stays 3.
    /// Clamping happens before DistinctUntilChanged, so repeated fallbacks to 0 are emitted once.
    /// </summary>
    public IObservable<int> GetCurrentPageIndexOfEdition(long editionId)
    {
        return GetFirstEdition(editionId)
            .SelectMany(edition => edition
                .FromPropertyChanged(nameof(Edition.CurrentPageIndex), () => edition.CurrentPageIndex)
                .StartWith(edition.CurrentPageIndex)
                .Select(x => x > 0 && x < edition.Pages.Count ? x : 0)
                .DistinctUntilChanged());
    }

    public IObservable<int> GetJumpedFromPageIndexOfEdition(long editionId)
    {
        return GetFirstEdition(editionId)
            .SelectMany(edition => edition
                .FromPropertyChanged(nameof(Edition.JumpedFromPageIndex), () => edition.JumpedFromPageIndex)
                .StartWith(edition.JumpedFromPageIndex)
                .WhereGreaterEqualZero());
    }

    /// <summary>
    /// Here DistinctUntilChanged compares the raw index before clamping, so -1 followed by 9 yields
    /// page 0 twice. Nothing is emitted while the edition has no pages, and each page is handed out
    /// as a soft copy rather than the live Realm object.
    /// </summary>
    public IObservable<IPage> GetCurrentPageOfEdition(long editionId) 
        => GetFirstEdition(editionId)
            .SelectMany(edition => edition
                .FromPropertyChanged(nameof(Edition.CurrentPageIndex), () => edition.CurrentPageIndex)
                .StartWith(edition.CurrentPageIndex)
                .DistinctUntilChanged()
                .Where(_ => edition.Pages.Any())
                .Select(x => edition.Pages[x > 0 && x < edition.Pages.Count ? x : 0])
                .Select(x => x.CreateSoftCopy()));


    /// <summary>
    /// Iterate flattens each emitted list into single editions, and FirstAsync completes after the
    /// first one whose Id matches, so callers wait until that edition exists. ObserveOn comes
    /// before FirstAsync so the Realm object reaches subscribers on the realm scheduler's thread.
    /// </summary>
    private IObservable<Edition> GetFirstEdition(long editionId)
    {
        return this.WhenAnyValue(x => x.CurrentEditions)
            .WhereNotNull()
            .Iterate()
            .ObserveOn(_realmScheduler)
            .FirstAsync(x => x.Id == editionId);
    }

    public IObservable<string> GetNameOfEdition(long editionId) =>
        GetFirstEdition(editionId)
            .SelectMany(edition => edition
                .FromPropertyChanged(nameof(Edition.Name), () => edition.Name)
                .StartWith(edition.Name));

    /// <summary>
    /// Listens to CollectionChanged on the Pages collection, casts each event's sender back to a
    /// page list, seeds the stream with the current pages and converts every list to soft copies;
    /// DistinctUntilChangedLists then drops lists equal to the previous one.
    /// </summary>
    public IObservable<IList<Page>> GetPagesOfEdition(long editionId)
    {
        return GetFirstEdition(editionId)
            .Select((edition) => (edition, edition.Pages.AsRealmCollection()))
            .SelectMany(x =>
                Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => x.Item2.CollectionChanged += h, h => x.Item2.CollectionChanged -= h)
                    .Select(b => (IList<Page>)b.Sender)
                    .StartWith(x.Item1.Pages)
                    .Select(c => c.ToSoftCopiedList())
                    .DistinctUntilChangedLists());
    }
    
    /// <summary>
    /// The count is re-read only when the Pages collection raises CollectionChanged, plus once at
    /// subscription.
    /// </summary>
    public IObservable<int> GetDownloadableFilesCountOfEdition(long editionId)
    {
        return GetFirstEdition(editionId)
            .Select((edition) => (edition, edition.Pages.AsRealmCollection()))
            .SelectMany(x => Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => x.Item2.CollectionChanged += h, h => x.Item2.CollectionChanged -= h)
                .Select((a) => x.Item1.DownloadableFilesCount)
                .StartWith(x.Item1.DownloadableFilesCount)
                .DistinctUntilChanged());
    }

    public IObservable<bool> IsEditionPreview(long editionId)
    {
        return GetFirstEdition(editionId)
            .SelectMany(edition => edition
                .FromPropertyChanged(nameof(Edition.IsPreview), () => edition.IsPreview)
                .StartWith(edition.IsPreview)
                .DistinctUntilChanged());
    }
    
    public IObservable<bool> IsEditionTextModeEnabled(long editionId)
    {
        return GetFirstEdition(editionId)
            .SelectMany(edition => edition
                .FromPropertyChanged(nameof(Edition.IsTextModeEnabled), () => edition.IsTextModeEnabled)
                .StartWith(edition.IsTextModeEnabled)
                .DistinctUntilChanged());
    }

    /// <summary>
    /// The returned subscription owns the pending write; disposing it before the edition is found
    /// means the write never happens.
    /// </summary>
    public IDisposable SetCurrentPageIndexOfEdition(long editionId, int pageIndex, bool isJump = false)
    {
        return SetEditionProperty(editionId, x => SetCurrentPageIndexOfEdition(x, pageIndex, isJump));
    }

    /// <summary>
    /// The origin is saved only for a real jump: current 2, jump to 7 gives JumpedFromPageIndex 2
    /// and CurrentPageIndex 7, while jumping to the current page keeps the earlier origin.
    /// </summary>
    private static void SetCurrentPageIndexOfEdition(Edition edition, int pageIndex, bool isJump)
    {
        if (isJump && (edition.CurrentPageIndex != pageIndex))
        {
            edition.JumpedFromPageIndex = edition.CurrentPageIndex;
        }
        edition.CurrentPageIndex = pageIndex;
    }

    public IDisposable SetCurrentPageIndexOfEdition(long editionId, long pageId, bool isJump = false)
    {
        return SetEditionProperty(editionId, x =>
        {
            // Looked up inside the write transaction; when the id is missing and the edition is
            // not a preview, nothing is changed but the transaction still commits.
            var page = x.Pages.FirstOrDefault(p => p.Id == pageId);
            if (page is not null)
            {
                SetCurrentPageIndexOfEdition(x, page.Index, isJump);
            }
            else if (x.IsPreview)
            {
                SetCurrentPageIndexOfEdition(x, 0, isJump);
            }
        });
    }

    /// <summary>
    /// Opens a realm from the provider on the realm scheduler, runs the setter inside a write
    /// transaction, commits and refreshes so other readers see the change. If the setter throws,
    /// the transaction is disposed without commit and the error is logged instead of faulting the
    /// subscription.
    /// </summary>
    private IDisposable SetEditionProperty(long editionId, Action<Edition> propertySetter)
    {
        return GetFirstEdition(editionId)
            .Do(edition =>
            {
                try
                {
                    var realm = _realmProvider.Invoke();
                    using var transaction = realm.BeginWrite();
                    propertySetter.Invoke(edition);
                    transaction.Commit();
                    realm.Refresh();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "SetEditionProperty threw exception: ");
                }
            })
            .SubscribeSafe();
    }
    
    public IDisposable ResetJumpedFromPageIndex(long editionId)
    {
        // -1 is the value this repository uses for "no jump recorded".
        return SetEditionProperty(editionId, x => x.JumpedFromPageIndex = -1);
    }
    
    #endregion

    #region Editions <--> API

    /// <summary>
    /// On any error other than 304 Not Modified, the ETag stored for this URL is removed so a later
    /// request does not reuse it.
    /// </summary>
    public IObservable<EditionAuthorizeResponse> GetEditionAuthorization(string authorizeUrl)
        => _tordeniaEndpointsService.Get<EditionAuthorizeResponse>(authorizeUrl).DoOnError(e =>
            RemoveETagFromEndpointsServiceIfNeeded(e, authorizeUrl));
    
    private void RemoveETagFromEndpointsServiceIfNeeded(Exception exception, string eTagKey)
    {
        if (exception.IsApiException(HttpStatusCode.NotModified) == false)
        {
            _tordeniaEndpointsService.RemoveETag(eTagKey);
        }
    }

    /// <summary>
    /// A null authorization yields an error observable; a 304 from the server means the stored
    /// edition is still current, so that cached edition is returned instead.
    /// </summary>
    public IObservable<Edition> UpdateEditionFromServer(long editionId, EditionAuthorizeResponse? authorization)
    {
        if (authorization != null)
        {
            // ObserveOn moves the result to the realm scheduler before PersistEdition writes it.
            return _tordeniaEndpointsService.UnauthorizedGet<Edition>(authorization.EditionJsonUrl)
                .ObserveOn(_realmScheduler)
                .Select(e => PersistEdition(e, authorization.MetaData))
                .Catch((FlurlHttpException e) =>
                {
                    return e.StatusCode == (int)HttpStatusCode.NotModified
                        ? GetFirstEdition(editionId)
                        : Observable.Throw<Edition>(e);
                });
        }

        return Observable.Throw<Edition>(new Exception("edition authorize response is null"));
    }

    private Edition PersistEdition(Edition newEdition, EditionMetaData? metaData)
    {
        var realm = _realmProvider.Invoke();
        using var transaction = realm.BeginWrite();
        // Without metadata both flags default to true.
        newEdition.IsTextModeEnabled = metaData?.IsTextModeEnabled ?? true;
        newEdition.IsPreview = metaData?.IsPreview ?? true;
        newEdition.SetEditionIdToPagesAndWidgets();

        var cachedEdition = realm.Find<Edition>(newEdition.Id);
        if (cachedEdition is null)
        {
            realm.Add(newEdition, true);
        }
        else
        {
            // File deletion is not awaited; the lists of removed resources are built synchronously
            // inside the call, so they are read from the cached edition before realm.Add replaces
            // it.
            RemoveChangedResourcesAsync(newEdition, cachedEdition).Ignore();
            // Copying the position keeps the reader on the same page after a server refresh.
            newEdition.CurrentPageIndex = cachedEdition.CurrentPageIndex;
            newEdition.JumpedFromPageIndex = cachedEdition.JumpedFromPageIndex;
            realm.Add(newEdition, true);
        }

        transaction.Commit();
        realm.Refresh();
        
        return newEdition;
    }

    private Task RemoveChangedResourcesAsync(Edition newEdition, Edition cachedEdition)
    {
        // A page counts as removed when no new page has the same id and download URL, so a changed
        // URL also deletes the old page and thumbnail files. Only downloadable widgets are
        // compared, by id and content; text images are compared by token.
        var removedPages = cachedEdition.Pages.Except(newEdition.Pages, (lhs, rhs) => lhs.Id == rhs.Id && lhs.DownloadUrl.EqualsSafe(rhs.DownloadUrl)).ToList();
        var removedAnimations = cachedEdition.Widgets.Where(x => x.IsDownloadable).Except(newEdition.Widgets.Where(x => x.IsDownloadable), (lhs, rhs) => lhs.Id == rhs.Id && lhs.Content.EqualsSafe(rhs.Content));
        var removedTextImages = cachedEdition.TextWidgetImages.Except(newEdition.TextWidgetImages, (lhs, rhs) => lhs.Token == rhs.Token);

        var removedFilePaths = removedPages.Select(x => x.PagePath)
            .Concat(removedPages.Select(x => x.PageThumbnailPath))
            .Concat(removedAnimations.Select(x => x.FilePath))
            .Concat(removedTextImages.Select(x => x.FilePath));
        
        return _fileService.DeleteFilesAsync(removedFilePaths.ToList());
    }

    #endregion
    
    public IDisposable InitializeCurrentPageIndexIfNeeded(long editionId)
    {
        if (IsEditionCached(editionId) == false)
        {
            // Runs only for editions absent from the realm at call time; once the edition appears,
            // an index of -1 is turned into 0.
            return SetEditionProperty(editionId, x => x.CurrentPageIndex = x.CurrentPageIndex == -1 ? 0 : x.CurrentPageIndex);
        }

        return Disposable.Empty;
    }

    private bool IsEditionCached(long editionId)
    {
        // Opens a realm on the calling thread, not on the realm scheduler.
        return _realmProvider.Invoke().Find<Edition>(editionId) is not null;
    }

    public void Dispose()
    {
        // Ends the CurrentEditions subscription; subscriptions returned by the setter methods
        // belong to their callers.
        _disposables.Dispose();
    }
}

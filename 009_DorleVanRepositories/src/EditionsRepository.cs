/*
 * Keeps a live view of the editions stored in Realm and exposes single values of one edition as
 * observables. It also writes edition state back through Realm transactions and fetches edition
 * data from a remote endpoints service to store it. CurrentEditions is filled from a Realm query
 * on the Realm scheduler. Every getter and setter starts from GetFirstEdition, which waits until
 * that list holds the requested id. UpdateEditionFromServer needs an authorization response such
 * as GetEditionAuthorization returns, and falls back to the stored edition on a NotModified reply.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Utility;
using Flurl.Http;
using Genesis.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Repositories
{
    public class
        EditionsRepository : ReactiveObject, IEditionsRepository, IDisposable
    {
        /// <summary>
        /// Holds the subscription that feeds CurrentEditions, so disposing it stops that property
        /// from updating.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly RealmProvider _realmProvider;
        private readonly IFileService _fileService;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        /// <summary>
        /// Realm queries, reads of live edition objects and write transactions in this class are
        /// routed onto this scheduler.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        private readonly ILogger _logger;

        public EditionsRepository(
            RealmProvider realmProvider,
            IFileService fileService,
            IPMXEndpointsService tordeniaEndpointsService,
            IScheduler realmScheduler,
            ILogger logger)
        {
            _realmProvider = realmProvider;
            _fileService = fileService;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _realmScheduler = realmScheduler;
            _logger = logger;

            _disposables = new CompositeDisposable();

            // Runs last because it uses _realmProvider and _realmScheduler, which must already be
            // assigned.
            InitCurrentEditionsProperty();
        }

        /// <summary>
        /// Stays null until the Realm query first emits, which is why GetFirstEdition filters out
        /// null before reading it.
        /// </summary>
        [ObservableAsProperty]
        private IList<Edition>? CurrentEditions { get; }

        private void InitCurrentEditionsProperty()
        {
            // Defer delays calling the provider until subscription, so SubscribeOn makes the Realm
            // instance and query get created on _realmScheduler rather than on the constructor's
            // thread.
            Observable.Defer(() => _realmProvider()
                    .All<Edition>()
                    .AsObservable())
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentEditions)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Emits the current index at once and then on each change, skipping repeated values; it
        /// does not complete on its own.
        /// </summary>
        public IObservable<int> GetCurrentPageIndexOfEdition(long editionId)
            => GetFirstEdition(editionId)
                .SelectMany(edition => edition
                    .FromPropertyChanged(nameof(edition.CurrentPageIndex), () => edition.CurrentPageIndex)
                    .StartWith(edition.CurrentPageIndex)
                    .DistinctUntilChanged());

        /// <summary>
        /// Negative values are filtered out, so the -1 that ResetJumpedFromPageIndex writes never
        /// reaches subscribers; repeated values are not removed here.
        /// </summary>
        public IObservable<int> GetJumpedFromPageIndexOfEdition(long editionId)
            => GetFirstEdition(editionId)
                .SelectMany(edition => edition
                    .FromPropertyChanged(nameof(edition.JumpedFromPageIndex), () => edition.JumpedFromPageIndex)
                    .StartWith(edition.JumpedFromPageIndex)
                    .WhereGreaterEqualZero());

        /// <summary>
        /// Indexes outside the page list are dropped rather than throwing: with 3 pages, index 3 or
        /// -1 emits nothing. Each page is passed through CreateSoftCopy instead of handing out the
        /// live Realm page.
        /// </summary>
        public IObservable<IPage> GetCurrentPageOfEdition(long editionId)
            => GetFirstEdition(editionId)
                .SelectMany(edition => edition
                    .FromPropertyChanged(nameof(edition.CurrentPageIndex), () => edition.CurrentPageIndex)
                    .StartWith(edition.CurrentPageIndex)
                    .DistinctUntilChanged()
                    .Where(x => x >= 0 && x < edition.Pages.Count)
                    .Select(x => edition.Pages[x])
                    .Select(x => x.CreateSoftCopy()));

        /// <summary>
        /// Iterate yields the editions of each emitted list one by one, and FirstAsync completes
        /// after the first one with a matching id. If that id never appears, nothing is emitted and
        /// any setter built on this never runs.
        /// </summary>
        private IObservable<Edition> GetFirstEdition(long editionId)
            => this.WhenAnyValue(x => x.CurrentEditions)
                .WhereNotNull()
                .Iterate(_realmScheduler)
                .ObserveOn(_realmScheduler)
                .FirstAsync(x => x.Id == editionId);

        public IObservable<string> GetNameOfEdition(long editionId)
            => GetFirstEdition(editionId)
                .SelectMany(edition => edition
                    .FromPropertyChanged(nameof(edition.Name), () => edition.Name)
                    .StartWith(edition.Name));

        /// <summary>
        /// Reacts only to CollectionChanged on the page collection, re-reading the sender list each
        /// time. Property changes inside a page do not emit. DistinctUntilChangedLists suppresses
        /// copies equal to the last one.
        /// </summary>
        public IObservable<IList<Page>> GetPagesOfEdition(long editionId)
            => GetFirstEdition(editionId)
                .Select(edition => (edition, pages: edition.Pages.AsRealmCollection()))
                .SelectMany(x => Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        handler => x.pages.CollectionChanged += handler,
                        handler => x.pages.CollectionChanged -= handler)
                    .Select(_ => (IList<Page>)_.Sender)
                    .StartWith(x.edition.Pages)
                    .Select(y => y.ToSoftCopiedList())
                    .DistinctUntilChangedLists());

        /// <summary>
        /// DownloadableFilesCount is re-read only when the page collection changes, so the emitted
        /// count is not refreshed by changes elsewhere.
        /// </summary>
        public IObservable<int> GetDownloadableFilesCountOfEdition(long editionId)
            => GetFirstEdition(editionId)
                .Select(edition => (edition, pages: edition.Pages.AsRealmCollection()))
                .SelectMany(x => Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        handler => x.pages.CollectionChanged += handler,
                        handler => x.pages.CollectionChanged -= handler)
                    .Select(_ => x.edition.DownloadableFilesCount)
                    .StartWith(x.edition.DownloadableFilesCount)
                    .DistinctUntilChanged());

        public IObservable<bool> IsEditionPreview(long editionId)
            => GetFirstEdition(editionId)
                .SelectMany(edition => edition
                    .FromPropertyChanged(nameof(edition.IsPreview), () => edition.IsPreview)
                    .StartWith(edition.IsPreview)
                    .DistinctUntilChanged());

        public IObservable<bool> IsEditionTextModeEnabled(long editionId)
            => GetFirstEdition(editionId)
                .SelectMany(edition => edition
                    .FromPropertyChanged(nameof(edition.IsTextModeEnabled), () => edition.IsTextModeEnabled)
                    .StartWith(edition.IsTextModeEnabled)
                    .DistinctUntilChanged());

        /// <summary>
        /// Returns the write subscription; disposing it before the edition is found cancels the
        /// write.
        /// </summary>
        public IDisposable SetCurrentPageIndexOfEdition(long editionId, int pageIndex, bool isJump = false)
            => SetEditionProperty(editionId, x =>
            {
                SetCurrentPageIndexOfEdition(x, pageIndex, isJump);
            });

        private static void SetCurrentPageIndexOfEdition(Edition edition, int pageIndex, bool isJump)
        {
            // The previous index is recorded only for a jump to a different page. With current
            // index 4, a jump to 4 leaves JumpedFromPageIndex unchanged.
            if (isJump && edition.CurrentPageIndex != pageIndex)
            {
                edition.JumpedFromPageIndex = edition.CurrentPageIndex;
            }

            // Preview editions reset an out-of-range index to 0: with 5 pages, index 7 becomes 0.
            // Other editions store the value as given, and GetCurrentPageOfEdition then skips it.
            edition.CurrentPageIndex = edition.IsPreview && pageIndex >= edition.Pages.Count
                ? 0
                : pageIndex;
        }

        public IDisposable SetCurrentPageIndexOfEdition(long editionId, long pageId, bool isJump = false)
            => SetEditionProperty(editionId, x =>
            {
                // An unknown page id changes nothing for a full edition but moves a preview
                // edition back to page 0.
                var page = x.Pages.FirstOrDefault(p => p.Id == pageId);
                if (page is not null)
                {
                    SetCurrentPageIndexOfEdition(x, page.Index, isJump);
                }
                else
                {
                    if (x.IsPreview)
                    {
                        SetCurrentPageIndexOfEdition(x, 0, isJump);
                    }
                }
            });

        /// <summary>
        /// The setter runs inside a write transaction on the Realm scheduler, and Refresh follows
        /// the commit so this realm's observers see the change. Any exception from the setter or
        /// the commit is swallowed; the using block then disposes the uncommitted transaction,
        /// which Realm rolls back.
        /// </summary>
        private IDisposable SetEditionProperty(long editionId, Action<Edition> propertySetter)
            => GetFirstEdition(editionId)
                .ObserveOn(_realmScheduler)
                .Do(edition =>
                {
                    try
                    {
                        var realm = _realmProvider();
                        using var transaction = realm.BeginWrite();
                        propertySetter(edition);
                        transaction.Commit();
                        realm.Refresh();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                })
                .SubscribeSafe();

        public IDisposable ResetJumpedFromPageIndex(long editionId)
            => SetEditionProperty(editionId, x => x.JumpedFromPageIndex = -1);

        /// <summary>
        /// The authorize URL is used both as the request address and as the ETag key.
        /// </summary>
        public IObservable<EditionAuthorizeResponse> GetEditionAuthorization(string authorizeUrl)
            => _tordeniaEndpointsService.Get<EditionAuthorizeResponse>(authorizeUrl, true)
                .DoOnError(e => RemoveETagFromEndpointsServiceIfNeeded(e, authorizeUrl));

        /// <summary>
        /// A NotModified API exception leaves the ETag in place; every other error removes the one
        /// stored under this key.
        /// </summary>
        private void RemoveETagFromEndpointsServiceIfNeeded(Exception exception, string eTagKey)
        {
            if (!exception.IsApiException(HttpStatusCode.NotModified))
            {
                _tordeniaEndpointsService.RemoveETag(eTagKey);
            }
        }

        /// <summary>
        /// A null authorization fails at once. A FlurlHttpException with status 304 is replaced by
        /// the edition already in Realm. Other Flurl errors are rethrown, and non-Flurl errors pass
        /// through unchanged.
        /// </summary>
        public IObservable<Edition> UpdateEditionFromServer(
            long editionId,
            EditionAuthorizeResponse? authorization)
            => authorization == null
                ? Observable.Throw<Edition>(
                    new Exception("edition authorize response is null"))
                : _tordeniaEndpointsService
                    .UnauthorizedGet<Edition>(authorization.EditionJsonUrl)
                    .ObserveOn(_realmScheduler)
                    .Select(newEdition => PersistEdition(
                        newEdition,
                        authorization.MetaData))
                    .Catch<Edition, FlurlHttpException>(e => e.StatusCode !=
                                                             (int)HttpStatusCode.NotModified
                        ? Observable.Throw<Edition>(e)
                        : GetFirstEdition(editionId));

        private Edition PersistEdition(
            Edition newEdition,
            EditionMetaData? metaData)
        {
            var realm = _realmProvider();
            using var transaction = realm.BeginWrite();

            // Missing metadata makes both flags default to true.
            newEdition.IsTextModeEnabled = metaData?.IsTextModeEnabled ?? true;
            newEdition.IsPreview = metaData?.IsPreview ?? true;
            // The edition id is set on pages and widgets before Add, so their stored rows carry
            // it.
            newEdition.SetEditionIdToPagesAndWidgets();

            var cachedEdition = realm.Find<Edition>(newEdition.Id);
            if (cachedEdition == null)
            {
                // Add with update set to true inserts or overwrites by primary key.
                realm.Add(newEdition, true);
            }
            else
            {
                // File deletion is started but not awaited, so it runs while the transaction
                // continues.
                RemoveChangedResourcesAsync(newEdition, cachedEdition)
                    .Ignore();

                // The reading position is kept unless the preview flag flipped: a cached preview
                // replaced by a full edition restarts at 0.
                newEdition.CurrentPageIndex = cachedEdition.IsPreview != newEdition.IsPreview
                    ? 0
                    : cachedEdition.CurrentPageIndex;
                newEdition.JumpedFromPageIndex = cachedEdition.JumpedFromPageIndex;

                realm.Add(newEdition, true);
            }

            transaction.Commit();
            realm.Refresh();

            return newEdition;
        }

        private Task RemoveChangedResourcesAsync(Edition newEdition, Edition cachedEdition)
        {
            // Each Except keeps the cached items that have no match in the new edition. A cached
            // page 7 whose DownloadUrl changed is therefore selected, and its files are deleted.
            var changedPages = cachedEdition.Pages.Except(newEdition.Pages, (lhs, rhs) =>
                    lhs.Id == rhs.Id && lhs.DownloadUrl.EqualsSafe(rhs.DownloadUrl))
                .ToList();

            // Only downloadable widgets are compared, matched by id and content; text widget
            // images are matched by token alone.
            var changedWidgets = cachedEdition.Widgets.Where(x => x.IsDownloadable)
                .Except(newEdition.Widgets.Where(x => x.IsDownloadable), (lhs, rhs) =>
                    lhs.Id == rhs.Id && lhs.Content.EqualsSafe(rhs.Content));

            var changedImages = cachedEdition.TextWidgetImages.Except(newEdition.TextWidgetImages,
                (lhs, rhs) => lhs.Token == rhs.Token);

            // Both the page file and its thumbnail are deleted for every changed page.
            var paths = changedPages.Select(x => x.PagePath)
                .Concat(changedPages.Select(x => x.PageThumbnailPath))
                .Concat(changedWidgets.Select(x => x.FilePath))
                .Concat(changedImages.Select(x => x.FilePath))
                .ToList();

            return _fileService.DeleteFilesAsync(paths);
        }

        /// <summary>
        /// Acts only when the edition is not yet in Realm. The write then waits through
        /// GetFirstEdition until the edition arrives, and turns -1 into 0.
        /// </summary>
        public IDisposable InitializeCurrentPageIndexIfNeeded(long editionId)
            => IsEditionCached(editionId)
                ? Disposable.Empty
                : SetEditionProperty(editionId, x =>
                    x.CurrentPageIndex = x.CurrentPageIndex == -1 ? 0 : x.CurrentPageIndex);

        /// <summary>
        /// Opens a realm through the provider on the calling thread rather than on _realmScheduler.
        /// </summary>
        private bool IsEditionCached(long editionId)
            => _realmProvider().Find<Edition>(editionId) != null;

        public void Dispose()
            => _disposables.Dispose();
    }
}

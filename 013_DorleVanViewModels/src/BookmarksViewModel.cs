/*
 * Shows bookmarks as a reactive list of view models, for all editions when the edition id is zero
 * or for one edition otherwise. On activation it loads bookmarks from the bookmarks service and
 * sorts them newest edition first. It wraps each in a bookmark view model that carries its own
 * selectable view model, then replaces the contents of a source list. The empty-text flag, the
 * edition groups and the group indexes are all derived from that source list. A click on an item
 * outside selection mode either opens the reader after storage and authorization checks (all
 * editions) or jumps to the page and closes the sliding container (one edition). Clicks made
 * during selection mode, long clicks and delete actions go through the shared selection mode
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Bookmarks;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Signals;
using DorleVan.Models.Storage;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels {

public sealed class BookmarksViewModel : ViewModelBase, IBookmarksViewModel {
    /// <summary>
    /// Zero means all bookmarks and reader navigation on click; any other value limits loading to
    /// that edition and turns a click into a page jump inside it.
    /// </summary>
    private readonly long _editionId;
    private readonly IMessageBus _messageBus;
    private readonly IEditionsRepository _editionsRepository;
    private readonly IBookmarksService _bookmarksService;
    private readonly ICoversRepository _coversRepository;
    private readonly SelectableViewModelFactory _selectableViewModelFactory;
    private readonly IFileService _fileService;
    private readonly IStorageService _storageService;
    private readonly BookmarkViewModelFactory _bookmarkViewModelFactory;
    private readonly INavigationService _navigationService;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IScheduler _mainScheduler;
    private readonly IScheduler _bindingScheduler;
    /// <summary>
    /// Holds the bookmark view models that this class creates; SetBookmarkViewModels replaces its
    /// contents wholesale and the previous items are disposed first.
    /// </summary>
    private readonly ISourceList<IBookmarkViewModel> _bookmarkViewModels;

    /// <summary>
    /// Every dependency is optional: a null argument is resolved through Splat's Locator, and the
    /// two factories fall back to local lambdas. The base class receives the bindingScheduler
    /// argument as passed, before the fallback below is applied.
    /// </summary>
    public BookmarksViewModel(
        long editionId = 0,
        IMessageBus messageBus = null,
        IEditionsRepository editionsRepository = null,
        IBookmarksService bookmarksService = null,
        ICoversRepository coversRepository = null,
        ISelectionModeService selectionModeService = null,
        IFileService fileService = null,
        IStorageService storageService = null,
        BookmarkViewModelFactory bookmarkViewModelFactory = null,
        SelectableViewModelFactory selectableViewModelFactory = null,
        INavigationService navigationService = null,
        IUserInteractionService userInteractionService = null,
        IScheduler mainScheduler = null,
        IScheduler bindingScheduler = null
    ) : base(bindingScheduler) {
        _editionId = editionId;
        _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
        _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
        _bookmarksService = bookmarksService ?? Locator.Current.GetService<IBookmarksService>();
        _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
        SelectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();
        _selectableViewModelFactory = selectableViewModelFactory ?? CreateSelectableViewModelFactory();
        _fileService = fileService ?? Locator.Current.GetService<IFileService>();
        _storageService = storageService ?? Locator.Current.GetService<IStorageService>();
        _bookmarkViewModelFactory = bookmarkViewModelFactory ?? CreateBookmarkViewModelFactory();
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
        _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;
        _bookmarkViewModels = new SourceList<IBookmarkViewModel>();

        Initialize();
    }

    private static BookmarkViewModelFactory CreateBookmarkViewModelFactory() =>
        (bookmark, index, selectableViewModel) => new BookmarkViewModel(bookmark, index, selectableViewModel);

    private static SelectableViewModelFactory CreateSelectableViewModelFactory() =>
        (service, scheduler) => new SelectableViewModel(service, scheduler);

    /// <summary>
    /// All subscriptions go into the activation's disposables. Derived properties are wired before
    /// the load starts, so the first loaded list already reaches every derived property.
    /// </summary>
    protected override void OnStartWithActivation(System.Reactive.Disposables.CompositeDisposable disposables) {
        InitProperties(disposables);
        InitStorageLimitInteraction(disposables);
        InitBookmarksDeletionAction(disposables);
    }

    /// <summary>
    /// BookmarkGroupIndexes watches BookmarkGroups, so it is set up after it.
    /// InitBookmarkViewModels comes last because it fills the list the others observe.
    /// </summary>
    private void InitProperties(System.Reactive.Disposables.CompositeDisposable disposables) {
        InitShowNoBookmarksAvailableTextProperty(disposables);
        InitBookmarkGroupsProperty(disposables);
        InitBookmarkGroupIndexesProperty(disposables);
        InitBookmarkViewModels(disposables);
    }

    private void InitShowNoBookmarksAvailableTextProperty(System.Reactive.Disposables.CompositeDisposable disposables) {
        // Example: count 0 and ShowProgressIndicator false shows the text; count 0 while the
        // progress indicator is true keeps it hidden; any count above 0 hides it.
        _bookmarkViewModels.CountChanged
            .Select(x => x == 0)
            .CombineLatest(this.WhenAnyValue(x => x.ShowProgressIndicator), (showText, showProgress) => showText && !showProgress)
            .SubscribeOn(_bindingScheduler)
            .ToPropertyEx(this, x => x.ShowNoBookmarksAvailableText)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// StartWith emits an empty grouping before the first change set. GroupBy keeps
    /// first-appearance order, so groups follow the publish-date sort. Example: bookmarks of
    /// editions 7, 7, 3 give two groups, 7 with two bookmarks and then 3 with one.
    /// </summary>
    private void InitBookmarkGroupsProperty(System.Reactive.Disposables.CompositeDisposable disposables) {
        // Groups are rebuilt whenever the list changes, including a same-size replacement.
        _bookmarkViewModels.Connect()
            .Select(_ => Unit.Default)
            .StartWith(Unit.Default)
            .Select(_ => _bookmarkViewModels.Items)
            .Select(
                x => x.GroupBy(z => z.Bookmark.EditionId, z => z.Bookmark).ToArray()
            )
            .ToPropertyEx(this, x => x.BookmarkGroups)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// WhereNotNull skips the null value BookmarkGroups has before its first emission.
    /// </summary>
    private void InitBookmarkGroupIndexesProperty(System.Reactive.Disposables.CompositeDisposable disposables) =>
        this.WhenAnyValue(x => x.BookmarkGroups)
            .WhereNotNull()
            .Select(x => x.ToGroupIndexes().ToArray())
            .ToPropertyEx(this, x => x.BookmarkGroupIndexes)
            .DisposeWith(disposables);

    /// <summary>
    /// A non-empty result that matches the current bookmarks item by item, by Bookmark's equality,
    /// is dropped so existing view models and their selection state survive. An empty result always
    /// passes, so the progress indicator still turns off and the list is cleared. View models are
    /// built before the switch to the main scheduler.
    /// </summary>
    private void InitBookmarkViewModels(System.Reactive.Disposables.CompositeDisposable disposables) =>
        GetBookmarks()
            .Select(
                x => x.OrderByDescending(b => b.EditionPublishedAt).ToList()
            )
            .Where(x => !x.Any() || !x.SequenceEqual(_bookmarkViewModels.Items.Select(vm => vm.Bookmark)))
            .Select(TransformToViewModels)
            .ObserveOn(_mainScheduler)
            .Do(_ => ShowProgressIndicator = false)
            .SubscribeSafe(SetBookmarkViewModels)
            .DisposeWith(disposables);

    private IObservable<IList<Bookmark>> GetBookmarks() =>
        _editionId == 0
            ? _bookmarksService.GetBookmarks()
            : _bookmarksService.GetBookmarks(_editionId);

    /// <summary>
    /// The index is the position in the sorted list, so 0 is a bookmark of the most recently
    /// published edition. Each bookmark gets a new selectable view model bound to the shared
    /// selection mode service.
    /// </summary>
    private IList<IBookmarkViewModel> TransformToViewModels(IEnumerable<Bookmark> bookmarks) =>
        bookmarks.Select(
            (bookmark, index) => _bookmarkViewModelFactory.Invoke(
                bookmark,
                index,
                _selectableViewModelFactory.Invoke(SelectionModeService, _bindingScheduler)
            )
        ).ToList();

    /// <summary>
    /// Clear and AddRange run inside one Edit, so observers get a single change set and the groups
    /// are rebuilt once per load.
    /// </summary>
    private void SetBookmarkViewModels(IList<IBookmarkViewModel> viewModels) {
        DisposeBookmarkViewModels();
        _bookmarkViewModels.Edit(x => {
            x.Clear();
            x.AddRange(viewModels);
        });
    }

    /// <summary>
    /// ToList takes a snapshot before disposing, so disposal does not enumerate the live item
    /// collection.
    /// </summary>
    private void DisposeBookmarkViewModels() {
        _bookmarkViewModels.Items
            .ToList()
            .ForEach(x => x.Dispose());
    }

    /// <summary>
    /// Whenever the storage service raises its interaction, the user's choice from the storage
    /// limit dialog becomes the interaction output.
    /// </summary>
    private void InitStorageLimitInteraction(System.Reactive.Disposables.CompositeDisposable disposables) =>
        _storageService.Interaction
            .RegisterHandler(
                async x => {
                    LimitVerifyAction limitVerifyAction = await _userInteractionService.ShowVerifyStorageLimitDialogAsync();
                    x.SetOutput(limitVerifyAction);
                }
            )
            .DisposeWith(disposables);

    /// <summary>
    /// ToList fixes the selection at the moment of the delete action, so later selection changes do
    /// not alter the batch.
    /// </summary>
    private IEnumerable<IBookmarkViewModel> GetSelectedItems() =>
        BookmarkViewModels.Items.Where(x => x.SelectableViewModel.IsSelected).ToList();

    /// <summary>
    /// Only Delete actions pass. SelectMany lets deletions overlap, and selection mode is cancelled
    /// each time a deletion observable emits.
    /// </summary>
    private void InitBookmarksDeletionAction(System.Reactive.Disposables.CompositeDisposable disposables) =>
        SelectionModeService.ActionWasExecuted
            .Where(mode => mode == SelectionMode.Delete)
            .Select(_ => GetSelectedItems())
            .SelectMany(DeleteBookmarks)
            .Do(_ => SelectionModeService.Cancel())
            .SubscribeSafe()
            .DisposeWith(disposables);

    /// <summary>
    /// ToObservable().ToList() gathers the bookmarks so the service gets one batch call. An empty
    /// selection produces an empty list, which is still passed on.
    /// </summary>
    private IObservable<Unit> DeleteBookmarks(IEnumerable<IBookmarkViewModel> bookmarkViewModels) =>
        bookmarkViewModels
            .Select(x => x.Bookmark)
            .ToObservable()
            .ToList()
            .SelectMany(
                x => _bookmarksService.DeleteBookmarks(x)
            )
            .ToSignal()
            .SubscribeOn(_bindingScheduler);

    /// <summary>
    /// The three subscriptions below each subscribe separately to the index stream, and each maps
    /// an index against a snapshot of the current items. An index outside the list throws
    /// ArgumentOutOfRangeException inside that Select. Disposing the returned object ends all
    /// three.
    /// </summary>
    public IDisposable SetClickedBookmarkIndexes(IObservable<int> clickedBookmarkIndexes) {
        CompositeDisposable disposables = new CompositeDisposable();
        IObservable<IBookmarkViewModel> bookmarkViewModels = clickedBookmarkIndexes
            .Select(
                x => _bookmarkViewModels.Items.ToList()[x]
            );
        // All-editions path. The progress indicator turns on before the cover fetch and turns off
        // in Finally, whether navigation succeeds or fails. Only the first cover emission is used.
        // An error in the per-click stream shows the default error snackbar before it is passed to
        // CatchAndLogException.
        bookmarkViewModels
            .Where(_ => _editionId == 0)
            .Where(x => x.SelectableViewModel.SelectionMode == SelectionMode.Ignore)
            .Select(x => x.Bookmark)
            .Where(
                async x => await IsOpenAllowedByStorageLimitAsync(x.EditionId)
            )
            .Do(
                _ => ToggleMainViewProgressIndicator(true)
            )
            .SelectMany(
                bookmark => _coversRepository
                            .GetCover(bookmark.EditionId)
                            .FirstAsync()
                            .Select(cover => new {bookmark, cover})
                            .SelectMany(x => HandleNavigationToReaderAtPageAsync(x.cover, x.bookmark.Page.Index).ToObservable())
                            .DoOnError(
                                e => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e)
                            )
                            .CatchAndLogException()
                            .Finally(() => ToggleMainViewProgressIndicator(false))
            )
            .SubscribeSafe()
            .DisposeWith(disposables);
        // Single-edition path: the bookmark's page becomes the edition's current page on the
        // binding scheduler, and then a close signal for the sliding view container is sent.
        bookmarkViewModels
            .Where(_ => _editionId != 0)
            .Where(x => x.SelectableViewModel.SelectionMode == SelectionMode.Ignore)
            .ObserveOn(_bindingScheduler)
            .Do(x => _editionsRepository.SetCurrentPageIndexOfEdition(_editionId, x.Bookmark.Page.Index))
            .Do(_ => _messageBus.SendMessage(new CloseSlidingViewContainerSignal()))
            .SubscribeSafe()
            .DisposeWith(disposables);
        // Clicks made while a selectable item is in any mode other than Ignore go to the selection
        // service instead of navigating.
        SelectionModeService.SetClickedViewModels(
            bookmarkViewModels
                .Select(x => x.SelectableViewModel)
                .Where(x => x.SelectionMode != SelectionMode.Ignore)
        ).DisposeWith(disposables);

        return disposables;
    }

    private void ToggleMainViewProgressIndicator(bool isVisible) =>
        _messageBus.SendMessage(new ToggleMainViewProgressIndicatorSignal(isVisible));

    /// <summary>
    /// Example: if the edition folder already exists, opening is allowed without a limit check. If
    /// it is missing, VerifyLimitAsync must return Ok.
    /// </summary>
    private async Task<bool> IsOpenAllowedByStorageLimitAsync(long editionId) {
        bool isAllowed = await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(editionId));
        if (!isAllowed) {
            isAllowed = await _storageService.VerifyLimitAsync() == LimitVerifyResult.Ok;
        }

        return isAllowed;
    }

    /// <summary>
    /// Uses only the first authorization response. The bookmark's page is recorded as current with
    /// setNotSynced false before navigating. A preview response leads to the cover detail view, and
    /// any other response opens the reader.
    /// </summary>
    private async Task HandleNavigationToReaderAtPageAsync(Cover cover, int pageIndex) {
        EditionAuthorizeResponse editionAuthorizeResponse = await _editionsRepository
            .GetEditionAuthorization(cover.EditionAuthorizeUrl)
            .FirstAsync();
        _editionsRepository.SetCurrentPageIndexOfEdition(cover.Id, pageIndex, setNotSynced: false);

        if (editionAuthorizeResponse.IsPreview) {
            _navigationService.NavigateToCoverDetailView(cover, editionAuthorizeResponse);
        }
        else {
            _navigationService.NavigateToReader(cover, editionAuthorizeResponse);
        }
    }

    /// <summary>
    /// Long clicks skip the Ignore filter used for ordinary clicks and are forwarded as selectable
    /// view models.
    /// </summary>
    public IDisposable SetLongClickedBookmarks(IObservable<IBookmarkViewModel> longClickedBookmarks) =>
        SelectionModeService.SetLongClickedViewModels(longClickedBookmarks.Select(x => x.SelectableViewModel));

    /// <summary>
    /// Base disposal runs first; the item view models are then disposed here explicitly.
    /// </summary>
    protected override void Dispose(bool disposing) {
        base.Dispose(disposing);
        DisposeBookmarkViewModels();
    }

    /// <summary>
    /// Set to false on the main scheduler once a loaded list arrives.
    /// </summary>
    [Reactive] public bool ShowProgressIndicator { get; private set; }

    [ObservableAsProperty] public bool ShowNoBookmarksAvailableText { get; }

    [ObservableAsProperty] public IGrouping<long, Bookmark>[] BookmarkGroups { get; }

    [ObservableAsProperty] public int[] BookmarkGroupIndexes { get; }

    /// <summary>
    /// A read-only view over the source list, used by GetSelectedItems as well as by consumers.
    /// </summary>
    public IObservableList<IBookmarkViewModel> BookmarkViewModels => _bookmarkViewModels.AsObservableList();

    public ISelectionModeService SelectionModeService { get; }
}


}

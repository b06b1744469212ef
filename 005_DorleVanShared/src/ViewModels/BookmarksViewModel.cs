/*
 * Shows a list of bookmarks, either across all editions (edition id 0) or for one edition, held in
 * a DynamicData source list of bookmark view models. On activation it loads the bookmarks, sorts
 * them newest edition first and wraps each in a view model with its own selectable state. From
 * that list it derives edition groups, group indexes and the empty-list flag. Clicks are routed by
 * selection mode and edition id: open the reader, jump to a page, or feed the selection service. A
 * deletion action from the selection service removes the selected bookmarks, and view models are
 * disposed whenever the list is replaced.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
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
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels.Factories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    public sealed class BookmarksViewModel : ViewModelBase, IBookmarksViewModel
    {
        /// <summary>
        /// Zero means bookmarks of all editions; any other value limits loading to that edition and
        /// changes what a click does.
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

        /// <summary>
        /// Owns the view models it holds: each load replaces the whole content, and the replaced
        /// items are disposed.
        /// </summary>
        private readonly ISourceList<IBookmarkViewModel> _bookmarkViewModels =
            new SourceList<IBookmarkViewModel>();

        /// <summary>
        /// Every null argument is resolved from the Splat locator, except the two factories, which
        /// fall back to constructing the concrete view models. Initialize is called only after
        /// every field and property has been assigned.
        /// </summary>
        public BookmarksViewModel(long editionId = 0, IMessageBus? messageBus = null,
            IEditionsRepository? editionsRepository = null,
            IBookmarksService? bookmarksService = null,
            ICoversRepository? coversRepository = null,
            ISelectionModeService? selectionModeService = null, IFileService? fileService = null,
            IStorageService? storageService = null,
            BookmarkViewModelFactory? bookmarkViewModelFactory = null,
            SelectableViewModelFactory? selectableViewModelFactory = null,
            INavigationService? navigationService = null,
            IUserInteractionService? userInteractionService = null,
            IScheduler? mainScheduler = null, IScheduler? bindingScheduler = null) : base(
            bindingScheduler)
        {
            _editionId = editionId;
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>()!;
            _editionsRepository =
                editionsRepository ?? Locator.Current.GetService<IEditionsRepository>()!;
            _bookmarksService = bookmarksService ?? Locator.Current.GetService<IBookmarksService>()!;
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>()!;
            SelectionModeService =
                selectionModeService ?? Locator.Current.GetService<ISelectionModeService>()!;
            _selectableViewModelFactory =
                selectableViewModelFactory ?? CreateSelectableViewModelFactory();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>()!;
            _storageService = storageService ?? Locator.Current.GetService<IStorageService>()!;
            _bookmarkViewModelFactory = bookmarkViewModelFactory ?? CreateBookmarkViewModelFactory();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
            _userInteractionService =
                userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>()!.MainScheduler;
            Initialize();
        }

        private static BookmarkViewModelFactory CreateBookmarkViewModelFactory()
        {
            return (bookmark, index, selectableViewModel) => new BookmarkViewModel(bookmark, index,
                selectableViewModel);
        }

        private static SelectableViewModelFactory CreateSelectableViewModelFactory()
        {
            return (service, scheduler) => new SelectableViewModel(service, scheduler);
        }

        /// <summary>
        /// Derived properties are wired before the storage handler and the deletion action.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitStorageLimitInteraction(disposables);
            InitBookmarksDeletionAction(disposables);
        }

        /// <summary>
        /// Groups are set up before group indexes because the indexes watch BookmarkGroups.
        /// Bookmark loading starts last, so the derived properties are already subscribed when the
        /// first list arrives.
        /// </summary>
        private void InitProperties(CompositeDisposable disposables)
        {
            InitShowNoBookmarksAvailableTextProperty(disposables);
            InitBookmarkGroupsProperty(disposables);
            InitBookmarkGroupIndexesProperty(disposables);
            InitBookmarkViewModels(disposables);
        }

        private void InitShowNoBookmarksAvailableTextProperty(CompositeDisposable disposables)
        {
            // The text is shown only for an empty list while no progress indicator is visible. For
            // example, a count of 0 with ShowProgressIndicator false gives true, and a count of 3
            // gives false.
            _bookmarkViewModels.CountChanged.Select((x => x == 0))
                .CombineLatest(this.WhenAnyValue(x => x.ShowProgressIndicator),
                    (showText, showProgress) => showText && !showProgress).SubscribeOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.ShowNoBookmarksAvailableText)
                .DisposeWith(disposables);
        }

        private void InitBookmarkGroupsProperty(CompositeDisposable disposables)
        {
            // Groups are rebuilt on every change of the list, including one that keeps the count.
            _bookmarkViewModels.Connect().Select((_) => Unit.Default).StartWith(Unit.Default)
                .Select((_) => _bookmarkViewModels.Items)
                .Select((x) => x.GroupBy(x => x.Bookmark.EditionId, x => x.Bookmark).ToArray())
                .ToPropertyEx(this, x => x.BookmarkGroups)
                .DisposeWith(disposables);
        }

        private void InitBookmarkGroupIndexesProperty(CompositeDisposable disposables)
        {
            // WhereNotNull skips the initial null, before any groups have been built.
            this
                .WhenAnyValue(x => x.BookmarkGroups)
                .WhereNotNull()
                .Select((x) => x.ToGroupIndexes().ToArray())
                .ToPropertyEx(this, x => x.BookmarkGroupIndexes)
                .DisposeWith(disposables);
        }

        private void InitBookmarkViewModels(CompositeDisposable disposables)
        {
            // A loaded list identical to the current bookmarks, in the same order, is dropped, so
            // unchanged data does not recreate and dispose the view models. For example, current
            // [A, B] and loaded [A, B] is dropped, while loaded [B, A] passes. An empty result
            // always passes, so the progress indicator still turns off and the empty text can
            // appear.
            GetBookmarks()
                .Select((x) => x.OrderByDescending(b => b.EditionPublishedAt).ToList())
                .Where(x => !x.Any() ||
                            !x.SequenceEqual(_bookmarkViewModels.Items.Select((vm) => vm.Bookmark)))
                .Select(TransformToViewModels)
                .ObserveOn(_mainScheduler)
                .Do((_) => { ShowProgressIndicator = false; })
                .SubscribeSafe(SetBookmarkViewModels)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Zero selects the overload without an edition id.
        /// </summary>
        private IObservable<IList<Bookmark>> GetBookmarks()
        {
            if (_editionId == 0)
            {
                return _bookmarksService.GetBookmarks();
            }

            return _bookmarksService.GetBookmarks(_editionId);
        }

        /// <summary>
        /// The index is the position in the sorted list. Each bookmark gets a fresh selectable view
        /// model that shares the selection service and binding scheduler.
        /// </summary>
        private IList<IBookmarkViewModel> TransformToViewModels(IEnumerable<Bookmark> bookmarks)
        {
            return bookmarks
                .Select((bookmark, index) => _bookmarkViewModelFactory.Invoke(bookmark, index,
                    _selectableViewModelFactory.Invoke(SelectionModeService, _bindingScheduler)))
                .ToList();
        }

        /// <summary>
        /// The old items are disposed before the edit. Clear and AddRange happen in one Edit, so
        /// subscribers receive a single change set.
        /// </summary>
        private void SetBookmarkViewModels(IList<IBookmarkViewModel> viewModels)
        {
            DisposeBookmarkViewModels();
            _bookmarkViewModels.Edit(x =>
            {
                x.Clear();
                x.AddRange(viewModels);
            });
        }

        private void DisposeBookmarkViewModels()
        {
            // ToList takes a snapshot, so the disposal loop does not iterate the live list.
            _bookmarkViewModels.Items.ToList().ForEach((x) => x.Dispose());
        }

        private void InitStorageLimitInteraction(CompositeDisposable disposables)
        {
            // Answers the storage service's interaction with the result of the storage-limit
            // dialog. The handler lives only as long as the activation's disposables.
            _storageService.Interaction.RegisterHandler(async (x) =>
                    x.SetOutput(await _userInteractionService.ShowVerifyStorageLimitDialogAsync()))
                .DisposeWith(disposables);
        }

        private IEnumerable<IBookmarkViewModel> GetSelectedItems()
        {
            // ToList fixes the selection at the moment the deletion action fires.
            return BookmarkViewModels.Items.Where(x => x.SelectableViewModel.IsSelected).ToList();
        }

        private void InitBookmarksDeletionAction(CompositeDisposable disposables)
        {
            // Only the Deletion action is handled. Selection mode is cancelled after the delete
            // call emits, not before.
            SelectionModeService.ActionWasExecuted.Where((mode) => mode == SelectionMode.Deletion)
                .Select((_) => GetSelectedItems())
                .SelectMany(DeleteBookmarks)
                .Do((_) => { SelectionModeService.Cancel(); })
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private IObservable<Unit> DeleteBookmarks(IEnumerable<IBookmarkViewModel> bookmarkViewModels)
        {
            // The selected bookmarks are collected into one list, so the service receives a single
            // delete call even for many items. An empty selection still calls it, with an empty
            // list.
            return bookmarkViewModels.Select((x) => x.Bookmark).ToObservable().ToList()
                .SelectMany((x) => _bookmarksService.DeleteBookmarks(x)).ToSignal()
                .SubscribeOn(_bindingScheduler);
        }

        /// <summary>
        /// Each click index is looked up in a fresh snapshot of the current items, so an index
        /// outside the list throws inside the Select. The three subscriptions below each evaluate
        /// the lookup on their own. The caller owns the returned disposable.
        /// </summary>
        public IDisposable SetClickedBookmarkIndexes(IObservable<int> clickedBookmarkIndexes)
        {
            CompositeDisposable disposables = new CompositeDisposable();
            IObservable<IBookmarkViewModel> viewModels = clickedBookmarkIndexes.Select(
                (x) => _bookmarkViewModels.Items.ToList()[x]);
            // In the all-editions view, a click outside selection mode opens the edition only if
            // storage allows it. The main progress indicator is shown before fetching the cover
            // and hidden in Finally, whether navigation succeeds or fails. Errors are logged and
            // swallowed inside the inner sequence, so one failed open does not end the click
            // subscription.
            viewModels.Where((_) => _editionId == 0).Where((x) => x.SelectableViewModel.SelectionMode == SelectionMode.None)
                .Select((x) => x.Bookmark)
                .Where(async (x) => await IsOpenAllowedByStorageLimitAsync(x.EditionId))
                .Do((_) => ToggleMainViewProgressIndicator(true))
                .SelectMany((bookmark) =>
                    _coversRepository.GetCover(bookmark.EditionId).FirstAsync()
                        .Select((cover) => new { bookmark, cover })
                        .SelectMany((x) =>
                            HandleNavigationToReaderAtPageAsync(x.cover, x.bookmark.Page.Index)
                                .ToObservable()).DoOnError((e) =>
                        {
                            // Shows the default error text alongside the caught exception.
                            _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e);
                        })
                        .CatchAndLogException()
                        .Finally(() => { ToggleMainViewProgressIndicator(false); }))
                .SubscribeSafe().DisposeWith(disposables);
            // In a single-edition view, a click outside selection mode stores the bookmark's page
            // as the edition's current page, passing true, and then closes the sliding container.
            viewModels.Where((_) => _editionId != 0).Where((x) => x.SelectableViewModel.SelectionMode == SelectionMode.None)
                .ObserveOn(_bindingScheduler)
                .Do((x) => { _editionsRepository.SetCurrentPageIndexOfEdition(_editionId,
                    x.Bookmark.Page.Index, true); })
                .Do((_) => { _messageBus.SendMessage(new CloseSlidingViewContainerSignal()); })
                .SubscribeSafe().DisposeWith(disposables);
            // Only clicks made while a selection mode is active reach the selection service.
            SelectionModeService.SetClickedViewModels(
                viewModels.Select((x) => x.SelectableViewModel)
                    .Where((x) => x.SelectionMode != SelectionMode.None)).DisposeWith(disposables);
            return disposables;
        }

        private void ToggleMainViewProgressIndicator(bool isVisible)
        {
            _messageBus.SendMessage(new ToggleMainViewProgressIndicatorSignal(isVisible));
        }

        /// <summary>
        /// An edition whose folder already exists may open without a storage check. Otherwise only
        /// a Verified result from the storage-limit check allows opening.
        /// </summary>
        private async Task<bool> IsOpenAllowedByStorageLimitAsync(long editionId)
        {
            bool isOpenAllowed =
                await _fileService.IsExistingFolderAsync(FilePaths.GetPathToEdition(editionId));
            if (!isOpenAllowed)
            {
                isOpenAllowed = await _storageService.VerifyLimitAsync() ==
                                LimitVerifyResult.Verified;
            }

            return isOpenAllowed;
        }

        /// <summary>
        /// Authorization is fetched before anything else. The page index is stored with false
        /// before navigating. A preview response leads to the cover detail view, and any other
        /// response leads to the reader.
        /// </summary>
        private async Task HandleNavigationToReaderAtPageAsync(Models.Covers.Cover cover, int pageIndex)
        {
            EditionAuthorizeResponse authorizeResponse =
                await _editionsRepository.GetEditionAuthorization(cover.EditionAuthorizeUrl).FirstAsync();
            _editionsRepository.SetCurrentPageIndexOfEdition(cover.Id, pageIndex, false);
            if (authorizeResponse.IsPreview)
            {
                _navigationService.NavigateToCoverDetailView(cover, authorizeResponse);
            }
            else
            {
                _navigationService.NavigateToReader(cover, authorizeResponse);
            }
        }

        /// <summary>
        /// Long clicks are forwarded as their selectable view models. The caller disposes the
        /// returned subscription.
        /// </summary>
        public IDisposable SetLongClickedBookmarks(IObservable<IBookmarkViewModel> longClickedBookmarks)
        {
            return SelectionModeService.SetLongClickedViewModels(longClickedBookmarks.Select(
                (x) => x.SelectableViewModel));
        }

        /// <summary>
        /// The bookmark view models are disposed after the base cleanup, whatever the value of
        /// disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            DisposeBookmarkViewModels();
        }

        /// <summary>
        /// Only ever set to false here, once a loaded list passes the filter.
        /// </summary>
        [Reactive]
        public bool ShowProgressIndicator { get; private set; }

        [ObservableAsProperty]
        public bool ShowNoBookmarksAvailableText { get; }

        /// <summary>
        /// Keyed by edition id. Groups follow the order in which editions first appear in the
        /// sorted list. The value is null until the property is first produced during activation.
        /// </summary>
        [ObservableAsProperty]
        public IGrouping<long, Bookmark>[]? BookmarkGroups { get; }

        [ObservableAsProperty]
        public int[]? BookmarkGroupIndexes { get; }

        /// <summary>
        /// A read-only view for the UI; changes go through the private source list.
        /// </summary>
        public IObservableList<IBookmarkViewModel> BookmarkViewModels =>
            _bookmarkViewModels.AsObservableList();

        public ISelectionModeService SelectionModeService { get; }
    }
}

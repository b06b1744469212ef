/*
 * Shows the covers of the category chosen through a category selector, and keeps a source list of
 * cover view models in step with the covers repository. When the category changes within the same
 * profile, the first page is fetched and _resetCoversDueCategoryChange is set. The covers pipeline
 * then replaces the list instead of appending to it, and clears the flag again. Derived flags for
 * the progress indicator, the empty text, the filter flap and the cover ratio are observable
 * properties wired in OnStart. Selection-mode actions (delete, share link, share PDF) are wired in
 * OnActivated, and clicks are routed in the MainTabViewModel region.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels.Factories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels
{
    public class CoversViewModel : ViewModelBase, ICoversViewModel
    {
        /// <summary>
        /// The only dependency with no Locator fallback; it supplies and receives the current
        /// category node and is disposed in Dispose.
        /// </summary>
        private readonly ICoverCategorySelector _categorySelector;
        private readonly CoverViewModelFactory _coverViewModelFactory;
        private readonly SelectableViewModelFactory _selectableViewModelFactory;
        private readonly IEmailService _emailService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IPMXDataService _tordeniaDataService;
        private readonly ISharingService _sharingService;
        private readonly IAppSettingsRepository _appSettingsRepository;

        protected readonly ICoversRepository _coversRepository;
        /// <summary>
        /// Used for throttling category changes and for the selectable view models; list edits go
        /// through _mainScheduler instead.
        /// </summary>
        private readonly IScheduler _cellScheduler;
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Owns its cover view models: they are disposed here on reset and in Dispose, not by the
        /// list itself.
        /// </summary>
        private readonly ISourceList<ICoverViewModel> _coverViewModels;

        /// <summary>
        /// Set by the fetch pipeline when the category switches within one profile, and cleared
        /// after each covers list is handled, so only the first list after a switch forces a full
        /// replace.
        /// </summary>
        private bool _resetCoversDueCategoryChange;

        /// <summary>
        /// A null argument falls back to the Splat Locator, except for categorySelector. Initialize
        /// and InitCommands run last, after every field is assigned, because the command lambdas
        /// read these fields.
        /// </summary>
        public CoversViewModel(
            ICoverCategorySelector categorySelector,
            CoverViewModelFactory coverViewModelFactory = null,
            SelectableViewModelFactory selectableViewModelFactory = null,
            ISelectionModeService selectionModeService = null,
            IEmailService emailService = null,
            INavigationService navigationService = null,
            IUserInteractionService userInteractionService = null,
            IPMXDataService tordeniaDataService = null,
            ISharingService sharingService = null,
            IAppSettingsRepository appSettingsRepository = null,
            ICoversRepository coversRepository = null,
            IScheduler cellScheduler = null,
            IScheduler mainScheduler = null,
            IScheduler bindingScheduler = null
        ) : base(bindingScheduler)
        {
            // Starts true so the progress indicator shows until the covers pipeline handles its
            // first list.
            IsLoadingCovers = true;

            _categorySelector = categorySelector;
            _emailService = emailService ?? Locator.Current.GetService<IEmailService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
            _coverViewModelFactory = coverViewModelFactory ?? CreateCoverViewModelFactory();
            _selectableViewModelFactory = selectableViewModelFactory ?? CreateSelectableViewModelFactory();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _cellScheduler = cellScheduler ?? Locator.Current.GetService<ISchedulerService>().CellScheduler;

            _coverViewModels = new SourceList<ICoverViewModel>();

            SelectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();

            Initialize();
            InitCommands();
        }

        /// <summary>
        /// Default factories, used when none are injected; each cover gets its own selectable view
        /// model.
        /// </summary>
        private static CoverViewModelFactory CreateCoverViewModelFactory()
        {
            return (cover, index, selectableViewModel) => new CoverViewModel(cover, index, selectableViewModel);
        }

        private static SelectableViewModelFactory CreateSelectableViewModelFactory()
        {
            return (service, scheduler) => new SelectableViewModel(service, scheduler);
        }

        /// <summary>
        /// The getter is private because the stream is only read through WhenAnyObservable, which
        /// follows whichever stream is assigned last.
        /// </summary>
        [Reactive]
        public IObservable<TreeNode<CoverCategory, long>> SelectedCategoryNodeSignals { private get; set; }

        /// <summary>
        /// Set back to true on a category switch and to false after every handled covers list; it
        /// is one of the three inputs to ShowsProgressIndicator.
        /// </summary>
        [Reactive]
        protected bool IsLoadingCovers { get; private set; }

        private void InitCommands()
        {
            FetchCoversPageOfCurrentCategoryCommand = CreateFetchCoversPageOfCurrentCategoryCommand();
            FetchNextCoversPageCommand = CreateFetchNextCoversPageCommand();
            FetchTORDENIADataCommand = CreateTORDENIADataCommand();
        }

        /// <summary>
        /// A failed fetch shows the snackbar and is replaced by Observables.Unit, so the command's
        /// execution ends normally and later Execute calls still run.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateFetchCoversPageOfCurrentCategoryCommand()
        {
            return ReactiveCommand.CreateFromObservable(
                () => FetchCoversPageOfCurrentCategory()
                    .DoOnError(ShowErrorSnackbar)
                    .OnErrorResumeNext(Observables.Unit),
                outputScheduler: _bindingScheduler
            );
        }

        /// <summary>
        /// With no category yet, this returns Observables.Unit without calling the repository.
        /// </summary>
        protected virtual IObservable<Unit> FetchCoversPageOfCurrentCategory()
        {
            return CurrentCategoryNode == null
                ? Observables.Unit
                : _coversRepository.FetchCoversPageBy(CurrentCategoryNode.Data, TabType.Covers);
        }

        /// <summary>
        /// Shared by all three commands; the message always names the covers data type, whichever
        /// fetch failed.
        /// </summary>
        private void ShowErrorSnackbar(Exception e)
        {
            _userInteractionService.ShowErrorSnackbarAsync(
                Translations.toast_error_data_update_failed.WithParams(TORDENIADataType.Covers),
                e
            );
        }

        /// <summary>
        /// Has the same error handling as the first-page command: snackbar, then a Unit result.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateFetchNextCoversPageCommand()
        {
            return ReactiveCommand.CreateFromObservable(
                () => FetchNextCoversPage()
                    .DoOnError(ShowErrorSnackbar)
                    .OnErrorResumeNext(Observables.Unit),
                outputScheduler: _bindingScheduler
            );
        }

        /// <summary>
        /// Reads CurrentCategoryNode at execution time, so it pages the category that is current
        /// when the command runs.
        /// </summary>
        protected virtual IObservable<Unit> FetchNextCoversPage()
        {
            return _coversRepository.FetchNextCoversPageBy(CurrentCategoryNode.Data, TabType.Covers);
        }

        /// <summary>
        /// The profile id is read from settings each time the command executes; ToSignal reduces
        /// the result to Unit so it matches the other commands.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateTORDENIADataCommand()
        {
            return ReactiveCommand.CreateFromObservable(
                () => _tordeniaDataService.FetchData(_appSettingsRepository.ProfileSettings.Id)
                    .ToSignal()
                    .DoOnError(ShowErrorSnackbar)
                    .OnErrorResumeNext(Observables.Unit),
                outputScheduler: _bindingScheduler
            );
        }

        /// <summary>
        /// The order follows the dependencies: ShowsNoCoversAvailableText observes
        /// ShowsProgressIndicator, and the later pipelines observe CurrentCategoryNode.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            InitShowProgressIndicatorProperty(disposables);
            InitShowNoCoversAvailableTextProperty(disposables);
            InitCurrentCategoryNodeProperty(disposables);
            HandleFetchingCoversPageOfCurrentCategory(disposables);
            HandleCategorySelection(disposables);
            InitCoverRatioProperty(disposables);
            InitCoverViewModelsProperty(disposables);
            InitShowsFilterFlapViewProperty(disposables);
        }

        private void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
        {
            ShouldShowProgressIndicator()
                .ToPropertyEx(
                    this,
                    x => x.ShowsProgressIndicator,
                    scheduler: null
                )
                .DisposeWith(disposables);
        }

        protected virtual IObservable<bool> ShouldShowProgressIndicator()
        {
            // CombineLatest emits only once all three sources have emitted. After that, any true
            // input shows the indicator: covers already loaded (false) but a settings fetch
            // running (true) gives true.
            return Observable.CombineLatest(
                this.WhenAnyValue(x => x.IsLoadingCovers),
                IsFetchingProfileSettings(),
                _coversRepository.IsFetchingData,
                (isLoading, isFetchingAppSettings, isFetchingCovers) =>
                {
                    return isLoading || isFetchingAppSettings || isFetchingCovers;
                }
            );
        }

        private IObservable<bool> IsFetchingProfileSettings()
        {
            // True only while the data type being fetched is profile or branding settings;
            // DistinctUntilChanged drops repeated values.
            return _tordeniaDataService.CurrentFetchingDataType
                .Select(x => x is TORDENIADataType.ProfileSettings || x is TORDENIADataType.BrandingSettings)
                .DistinctUntilChanged();
        }

        private void InitShowNoCoversAvailableTextProperty(CompositeDisposable disposables)
        {
            // The empty text needs both an item count of 0 and a hidden progress indicator, so it
            // never shows while loading.
            Observable.CombineLatest(
                    _coverViewModels.CountChanged.Select(x => x == 0),
                    this.WhenAnyValue(x => x.ShowsProgressIndicator),
                    (x, y) => x && !y
                )
                .ToPropertyEx(
                    this,
                    x => x.ShowsNoCoversAvailableText,
                    scheduler: null
                )
                .DisposeWith(disposables);
        }

        private void InitCurrentCategoryNodeProperty(CompositeDisposable disposables)
        {
            // The predicate skips the first node, while CurrentCategoryNode is still null, and
            // nodes with the same Id. For any other node IsLoadingCovers goes back to true until
            // the new category's covers are handled.
            GetCurrentCategoryNode()
                .DoWhere(
                    x => CurrentCategoryNode != null && !x.Id.Equals(CurrentCategoryNode.Id),
                    _ => IsLoadingCovers = true
                )
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(
                    this,
                    x => x.CurrentCategoryNode,
                    initialValue: CurrentCategoryNode
                )
                .DisposeWith(disposables);
        }

        protected virtual IObservable<TreeNode<CoverCategory, long>> GetCurrentCategoryNode()
        {
            return _categorySelector.GetCurrentCategoryNode();
        }

        private void HandleFetchingCoversPageOfCurrentCategory(CompositeDisposable disposables)
        {
            // Buffer(2, 1) pairs each distinct category with the one before it, so the first
            // category alone never fetches. For example, A then B in profile 1 gives [A, B], which
            // fetches. B in profile 1 then C in profile 2 is filtered out, so a profile switch
            // fetches nothing here. Switch drops the running fetch when a newer category arrives.
            this
                .WhenAnyValue(x => x.CurrentCategoryNode)
                .WhereNotNull()
                .DistinctUntilChanged((lhs, rhs) => lhs.Data.EqualsSafe(rhs.Data))
                .Buffer(2, 1)
                .Where(x => x[0].Data.ProfileId == x[1].Data.ProfileId)
                .Do(_ => _resetCoversDueCategoryChange = true)
                .Select(_ => FetchCoversPageOfCurrentCategoryCommand.Execute())
                .Switch()
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void HandleCategorySelection(CompositeDisposable disposables)
        {
            // Each node's SetCurrentCategoryNode handle is added to the same disposables, so these
            // handles build up until the view model stops.
            this
                .WhenAnyObservable(x => x.SelectedCategoryNodeSignals)
                .WhereNotNull()
                .SubscribeSafe(x => SetCurrentCategoryNode(x).DisposeWith(disposables))
                .DisposeWith(disposables);
        }

        private IDisposable SetCurrentCategoryNode(TreeNode<CoverCategory, long> node)
        {
            return _categorySelector.SetCurrentCategoryNode(node);
        }

        private void InitCoverRatioProperty(CompositeDisposable disposables)
        {
            // CoverRatio follows the profile setting, so a settings change updates the layout
            // ratio without reloading the covers.
            _appSettingsRepository.WhenAnyValue(x => x.ProfileSettings.CoverRatio)
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(
                    this,
                    x => x.CoverRatio
                )
                .DisposeWith(disposables);
        }

        private void InitCoverViewModelsProperty(CompositeDisposable disposables)
        {
            // Category changes go through a 500 ms throttle on the cell scheduler. Switch drops
            // the covers stream of the previous category, so its late lists are never applied.
            this.WhenAnyValue(x => x.CurrentCategoryNode)
                .WhereNotNull()
                .ThrottleAfterFirst(TimeSpan.FromMilliseconds(500), _cellScheduler)
                .Select(_ => GetCovers())
                .Switch()
                .Do(HandleSetCoversIfNeeded)
                .Do(_ => IsLoadingCovers = false)
                .Do(_ => _resetCoversDueCategoryChange = false)
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        protected virtual IObservable<IList<Cover>> GetCovers()
        {
            return _coversRepository.GetCoversBy(CurrentCategoryNode.Data, TabType.Covers);
        }

        private void HandleSetCoversIfNeeded(IList<Cover> covers)
        {
            // Compares element by element but ignores last-opened dates. Opening a cover then
            // re-emits an equal list, and that list is skipped instead of rebuilding the grid.
            bool isSameAsCoverViewModels = covers
                .SequenceEqual(
                    _coverViewModels.Items.Select(x => x.Cover),
                    (lhs, rhs) => lhs.EqualsIgnoringLastOpenedDate(rhs)
                );

            // An empty list always passes, so the items are cleared; a non-empty list passes only
            // if it differs from what is shown.
            if (!covers.Any() || !isSameAsCoverViewModels)
            {
                HandleSetCovers(covers);
            }
        }

        private void HandleSetCovers(IList<Cover> covers)
        {
            // Resetting disposes the old view models first and then schedules the replacement;
            // otherwise only the new covers are appended.
            if (ShouldResetCovers(covers))
            {
                DisposeCoverViewModels();
                SetCoverViewModels(covers);
                return;
            }

            AppendCoverViewModels(covers);
        }

        protected virtual bool ShouldResetCovers(IList<Cover> covers)
        {
            // The checks run left to right, so an empty list returns true before covers.Last()
            // could be called. A list whose last cover belongs to the first page is a fresh first
            // page and replaces the items.
            return _resetCoversDueCategoryChange
                   || covers.Any() == false
                   || IsCoversOfDifferentProfile(covers)
                   || _coversRepository.IsCoverOfFirstPage(covers.Last().Id, CurrentCategoryNode.Data);
        }

        private bool IsCoversOfDifferentProfile(IList<Cover> covers)
        {
            // Compares the profile of the first shown item with that of the first incoming cover.
            // With no items shown and a non-empty list, null differs from the id, so the items are
            // reset.
            long? profileId = _coverViewModels
                .Items
                .FirstOrDefault()
                ?.Cover
                .ProfileId;

            long? coversProfileId = covers
                .FirstOrDefault()
                ?.ProfileId;

            return profileId != coversProfileId;
        }

        private void DisposeCoverViewModels()
        {
            // Only disposes; the items leave the list when the scheduled Clear in
            // SetCoverViewModels runs.
            foreach (var coverViewModel in _coverViewModels.Items)
            {
                coverViewModel.Dispose();
            }
        }

        private void SetCoverViewModels(IEnumerable<Cover> covers)
        {
            // The view models are built on the calling thread, so the scheduled work only swaps
            // items. Edit applies Clear and AddRange as one change set, so observers see one
            // change instead of two.
            IEnumerable<ICoverViewModel> viewModels = TransformToCoverViewModels(covers);

            _mainScheduler.Schedule(
                () => _coverViewModels.Edit(
                    x =>
                    {
                        x.Clear();
                        x.AddRange(viewModels);
                    })
            );
        }

        private IEnumerable<ICoverViewModel> TransformToCoverViewModels(IEnumerable<Cover> covers)
        {
            // ToList materializes the sequence, so each cover gets exactly one view model and one
            // selectable view model instead of new ones on every enumeration.
            return covers.Select(
                (cover, index) => _coverViewModelFactory(
                    cover,
                    index,
                    _selectableViewModelFactory(SelectionModeService, _cellScheduler)
                )
            ).ToList();
        }

        private void AppendCoverViewModels(IEnumerable<Cover> covers)
        {
            // Drops covers whose Id is already shown: with ids 1, 2, 3 shown and 1 to 6 incoming,
            // only 4, 5 and 6 are turned into view models.
            IEnumerable<Cover> coversToAppend = covers.Except(
                _coverViewModels.Items.Select(x => x.Cover),
                (lhs, rhs) => lhs.Id == rhs.Id
            );

            IEnumerable<ICoverViewModel> viewModels = TransformToCoverViewModels(coversToAppend);

            _mainScheduler.Schedule(
                () => _coverViewModels.AddRange(viewModels)
            );
        }

        /// <summary>
        /// A read-only view of the source list; edits go only through the private list on
        /// _mainScheduler.
        /// </summary>
        public IObservableList<ICoverViewModel> CoverViewModels => _coverViewModels.AsObservableList();

        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty]
        public bool ShowsNoCoversAvailableText { get; }

        [ObservableAsProperty]
        public virtual bool ShowsFilterFlapView { get; }

        private void InitShowsFilterFlapViewProperty(CompositeDisposable disposables)
        {
            // The flap shows for a non-root node or a root with children, and only while hidden
            // categories are disabled. A root with no children gives false; a child node with the
            // feature off gives true; any node with the feature on gives false.
            this.WhenAnyValue(x => x.CurrentCategoryNode)
                .WhereNotNull()
                .CombineLatest(
                    _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsHiddenCategoriesEnabled),
                    Tuple.Create
                )
                .Select(
                    x => (x.Item1.IsRoot == false || x.Item1.ChildNodes.Any())
                         && (x.Item2 == false)
                )
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(
                    this,
                    x => x.ShowsFilterFlapView,
                    initialValue: ShowsFilterFlapView
                )
                .DisposeWith(disposables);
        }

        [ObservableAsProperty]
        public float CoverRatio { get; }

        [ObservableAsProperty]
        public TreeNode<CoverCategory, long> CurrentCategoryNode { get; }

        public ISelectionModeService SelectionModeService { get; }

        #region Command

        public ReactiveCommandBase<Unit, Unit> FetchCoversPageOfCurrentCategoryCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchNextCoversPageCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; private set; }

        #endregion

        /// <summary>
        /// Each selection action has its own subscription and ends by cancelling selection mode.
        /// The subscriptions live only as long as the activation disposables.
        /// </summary>
        protected override void OnActivated(CompositeDisposable disposables)
        {
            // The selected items are captured when the delete action fires, and their count is
            // passed to the confirmation dialog.
            SelectionModeService.ActionWasExecuted
                .Where(x => x == SelectionMode.Deletion)
                .Select(_ => GetSelectedItems())
                .Where(x => _userInteractionService.ShowDeleteEditionsDialogAsync(x.Count))
                .Do(x => DeleteEditionFiles(x, disposables))
                .Do(_ => SelectionModeService.Cancel())
                .SubscribeSafe()
                .DisposeWith(disposables);

            SelectionModeService.ActionWasExecuted
                .Where(x => x == SelectionMode.ShareDynamicLink)
                .SelectMany(_ => ShareCoverDynamicLinks())
                .Do(_ => SelectionModeService.Cancel())
                .SubscribeSafe()
                .DisposeWith(disposables);

            SelectionModeService.ActionWasExecuted
                .Where(x => x == SelectionMode.SharePdf)
                .SelectMany(_ => ShareCoverPdfUrls())
                .Do(_ => SelectionModeService.Cancel())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private IList<ICoverViewModel> GetSelectedItems()
        {
            // Reads IsSelected at call time, so each action sees the selection as it stands when
            // that action runs.
            return _coverViewModels
                .Items
                .Where(x => x.SelectableViewModel.IsSelected)
                .ToList();
        }

        private static void DeleteEditionFiles(
            IEnumerable<ICoverViewModel> coverViewModels,
            CompositeDisposable disposables
        )
        {
            // Each item's DeleteEditionFolder command runs through SelectMany, so the deletions
            // are merged and not run one after another.
            coverViewModels.ToObservable()
                .SelectMany(x => x.DeleteEditionFolder.Execute())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private IObservable<Unit> ShareCoverDynamicLinks()
        {
            // Errors are shown in a dialog before CatchAndLogException handles them.
            return _sharingService
                .ShareCovers(GetSelectedItems().Select(x => x.Cover))
                .DoOnError(
                    e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e)
                )
                .CatchAndLogException();
        }

        private IObservable<Unit> ShareCoverPdfUrls()
        {
            // Defer builds the share text when the action fires and not when the pipeline is set
            // up. A null first argument leaves the first compose parameter unset.
            return Observable
                .Defer(() => _emailService.ComposePlainAsync(null, GetPdfShareText()).ToObservable())
                .DoOnError(
                    e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e)
                )
                .CatchAndLogException();
        }

        private string GetPdfShareText()
        {
            // Two covers titled A and B with PDF links p and q give "A:\np\n\nB:\nq\n\n".
            return GetSelectedItems()
                .Select(x => x.Cover)
                .Select(x => $"{x.Title}:\n{x.PdfUrl}\n\n")
                .Aggregate(string.Empty, (current, next) => current + next);
        }

        #region MainTabViewModel

        /// <summary>
        /// Each clicked index is looked up in a snapshot of the current items. With selection mode
        /// off the cover is opened; otherwise its selectable view model goes to the selection
        /// service. clickedCovers is subscribed twice, so the lookup runs once for each branch. The
        /// caller owns the returned disposable, which also holds each navigation handle.
        /// </summary>
        public IDisposable SetClickedCoverIndexes(IObservable<int> clickedCoverIndexes)
        {
            var disposables = new CompositeDisposable();

            var clickedCovers = clickedCoverIndexes
                .Select(x => _coverViewModels.Items.ToList()[x]);

            clickedCovers
                .Where(x => x.SelectableViewModel.SelectionMode == SelectionMode.None)
                .SubscribeSafe(
                    x => _navigationService.NavigateToCoverDetailView(x.Cover)
                        .DisposeWith(disposables)
                )
                .DisposeWith(disposables);

            SelectionModeService.SetClickedViewModels(
                    clickedCovers
                        .Select(x => x.SelectableViewModel)
                        .Where(x => x.SelectionMode != SelectionMode.None)
                )
                .DisposeWith(disposables);

            return disposables;
        }

        /// <summary>
        /// Long clicks are passed on as selectable view models, and the selection service decides
        /// how they affect selection mode.
        /// </summary>
        public IDisposable SetLongClickedCovers(IObservable<ICoverViewModel> longClickedCovers)
        {
            return SelectionModeService.SetLongClickedViewModels(
                longClickedCovers.Select(x => x.SelectableViewModel)
            );
        }

        #endregion


        #region Disposable

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The cover view models are disposed after the base teardown, because they are owned
            // here and are not disposed by the source list. So is the category selector (none for
            // downloaded covers): a rebuilt page's selector takes over its tab signals.
            DisposeCoverViewModels();
            _categorySelector?.Dispose();
        }

        #endregion
    }
}

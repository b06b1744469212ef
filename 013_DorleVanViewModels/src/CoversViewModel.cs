/*
 * Shows a paged list of covers for the current cover category. It feeds the category into the
 * repositories, fetches pages, and keeps a DynamicData source list of cover view models in step
 * with the cover stream. OnStart wires the reactive properties and fetch pipelines, and
 * OnActivated wires the delete and share actions of the selection mode. A category switch within
 * the same profile sets _resetCoversDueCategoryChange and runs the page fetch. When the next
 * covers arrive, that flag makes the list rebuild instead of grow, and it is then cleared. Click
 * and long-click streams from the view come in through SetClickedCoverIndexes and
 * SetLongClickedCovers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Extensions.ReactiveUI;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;
using DorleVan.Models.TORDENIA;
using DorleVan.Models.Settings;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using TreeMenuView.Shared.Models;
using Unit = System.Reactive.Unit;

namespace DorleVan.ViewModels
{
    /// <summary>
    /// Constructor dependencies are optional so tests can inject them; any left null is resolved
    /// from the Splat Locator.
    /// </summary>
    public class CoversViewModel : ViewModelBase, ICoversViewModel
    {
        /// <summary>
        /// Has only a public setter. WhenAnyObservable in HandleCategorySelection follows whichever
        /// observable is assigned last, so assigning a new stream replaces the old one.
        /// </summary>
        [Reactive]
        public IObservable<TreeNode<CoverCategory, long>> SelectedCategoryNodeSignals { private get; set; }

        /// <summary>
        /// Starts true in the constructor so the progress indicator shows until the first cover
        /// list has been applied.
        /// </summary>
        [Reactive]
        protected bool IsLoadingCovers { get; private set; }

        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty]
        public bool ShowsNoCoversAvailableText { get; }

        [ObservableAsProperty]
        public virtual bool ShowsFilterFlapView { get; }

        [ObservableAsProperty]
        public float CoverRatio { get; }

        [ObservableAsProperty]
        public TreeNode<CoverCategory, long> CurrentCategoryNode { get; }

        /// <summary>
        /// The view reads this read-only view of _coverViewModels; all edits go through the private
        /// source list on the main scheduler.
        /// </summary>
        public IObservableList<ICoverViewModel> CoverViewModels => _coverViewModels.AsObservableList();

        public ISelectionModeService SelectionModeService { get; }

        public ReactiveCommandBase<Unit, Unit> FetchCoversPageOfCurrentCategoryCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchNextCoversPageCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; private set; }

        private readonly CoverViewModelFactory _coverViewModelFactory;
        private readonly SelectableViewModelFactory _selectableViewModelFactory;
        private readonly IEmailService _emailService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IPMXDataService _tordeniaDataService;
        private readonly ISharingService _sharingService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        protected readonly ICoverCategoriesRepository _categoriesRepository;
        protected readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;
        /// <summary>
        /// The cell scheduler throttles category changes and is handed to every
        /// SelectableViewModel.
        /// </summary>
        private readonly IScheduler _cellScheduler;
        /// <summary>
        /// The main scheduler runs every edit of _coverViewModels.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// The binding scheduler is the output scheduler of the three commands and the subscribe
        /// scheduler of several property streams.
        /// </summary>
        private readonly IScheduler _bindingScheduler;

        private readonly ISourceList<ICoverViewModel> _coverViewModels;
        /// <summary>
        /// Set when a category change triggers a fresh page fetch and cleared after the next cover
        /// list is applied, so that list replaces the old items instead of being appended.
        /// </summary>
        private bool _resetCoversDueCategoryChange;

        public CoversViewModel(CoverViewModelFactory coverViewModelFactory = null,
                               SelectableViewModelFactory selectableViewModelFactory = null,
                               ISelectionModeService selectionModeService = null,
                               IEmailService emailService = null,
                               INavigationService navigationService = null,
                               IUserInteractionService userInteractionService = null,
                               IPMXDataService tordeniaDataService = null,
                               ISharingService sharingService = null,
                               IAppSettingsRepository appSettingsRepository = null,
                               ICoverCategoriesRepository categoriesRepository = null,
                               ICoversRepository coversRepository = null,
                               IEditionsRepository editionsRepository = null,
                               IScheduler cellScheduler = null,
                               IScheduler mainScheduler = null,
                               IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Set before any stream exists, so ShowsProgressIndicator is true from the first
            // combined value.
            IsLoadingCovers = true;
            _emailService = emailService ?? Locator.Current.GetService<IEmailService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>();
            _coverViewModelFactory = coverViewModelFactory ?? CreateCoverViewModelFactory();
            _selectableViewModelFactory = selectableViewModelFactory ?? CreateSelectableViewModelFactory();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _categoriesRepository = categoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>();
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _cellScheduler = cellScheduler ?? Locator.Current.GetService<ISchedulerService>().CellScheduler;
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;
            _coverViewModels = new SourceList<ICoverViewModel>();
            SelectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();
            // Initialize runs before InitCommands, so the command properties are still null while
            // it runs.
            Initialize();
            InitCommands();
        }

        private static CoverViewModelFactory CreateCoverViewModelFactory() =>
            (cover, index, selectableViewModel) => new CoverViewModel(cover, index, selectableViewModel);

        private static SelectableViewModelFactory CreateSelectableViewModelFactory() =>
            (service, scheduler) => new SelectableViewModel(service, scheduler);

        private void InitCommands()
        {
            FetchCoversPageOfCurrentCategoryCommand = CreateFetchCoversPageOfCurrentCategoryCommand();
            FetchNextCoversPageCommand = CreateFetchNextCoversPageCommand();
            FetchTORDENIADataCommand = CreateTORDENIADataCommand();
        }

        /// <summary>
        /// The error is shown in a snackbar and then replaced by a single Unit. The command's
        /// observable therefore completes normally instead of faulting.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateFetchCoversPageOfCurrentCategoryCommand() =>
            ReactiveCommand.CreateFromObservable(() => FetchCoversPageOfCurrentCategory()
                                                      .DoOnError(ShowErrorSnackbar)
                                                      .OnErrorResumeNext(Observables.Unit), outputScheduler: _bindingScheduler);

        /// <summary>
        /// With no current category it returns a single Unit and fetches nothing.
        /// </summary>
        protected virtual IObservable<Unit> FetchCoversPageOfCurrentCategory() =>
            CurrentCategoryNode is not null ? _coversRepository.FetchCoversPageBy(CurrentCategoryNode.Data, MainViewTab.Covers) : Observables.Unit;

        /// <summary>
        /// The message always names the EditionFiles data type, whichever of the three commands
        /// failed.
        /// </summary>
        private void ShowErrorSnackbar(Exception e) =>
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(new object[] { TORDENIADataType.EditionFiles }), e);

        private ReactiveCommand<Unit, Unit> CreateFetchNextCoversPageCommand() =>
            ReactiveCommand.CreateFromObservable(() => FetchNextCoversPage()
                                                      .DoOnError(ShowErrorSnackbar)
                                                      .OnErrorResumeNext(Observables.Unit), outputScheduler: _bindingScheduler);

        /// <summary>
        /// Dereferences CurrentCategoryNode.Data without a null branch, so it must run only after a
        /// category node is set.
        /// </summary>
        protected virtual IObservable<Unit> FetchNextCoversPage() =>
            _coversRepository.FetchNextCoversPageBy(CurrentCategoryNode.Data, MainViewTab.Covers);

        /// <summary>
        /// Fetches data for the current profile's Id. ToSignal maps the result to the command's
        /// Unit output, and errors are handled as in the other two commands.
        /// </summary>
        private ReactiveCommand<Unit, Unit> CreateTORDENIADataCommand() =>
            ReactiveCommand.CreateFromObservable(() => _tordeniaDataService.FetchData(_appSettingsRepository.ProfileSettings.Id)
                                                      .ToSignal()
                                                      .DoOnError(ShowErrorSnackbar)
                                                      .OnErrorResumeNext(Observables.Unit), outputScheduler: _bindingScheduler);

        /// <summary>
        /// ShowsNoCoversAvailableText is derived from ShowsProgressIndicator, and several later
        /// streams from CurrentCategoryNode. The properties they read are bound first.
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
            IObservable<bool> shouldShowProgressIndicator = ShouldShowProgressIndicator();
            shouldShowProgressIndicator.ToPropertyEx(this, x => x.ShowsProgressIndicator).DisposeWith(disposables);
        }

        /// <summary>
        /// CombineLatest emits nothing until all three sources have produced a value; after that,
        /// any one being true shows the indicator.
        /// </summary>
        protected virtual IObservable<bool> ShouldShowProgressIndicator() =>
            Observable.CombineLatest(this.WhenAnyValue(x => x.IsLoadingCovers), IsFetchingProfileSettings(), _coversRepository.IsFetchingData,
                (isLoading, isFetchingAppSettings, isFetchingCovers) => isLoading || isFetchingAppSettings || isFetchingCovers);

        /// <summary>
        /// True while the current fetch type is AppData or ProfileData. DistinctUntilChanged stops
        /// repeats of the same value from re-triggering the combination.
        /// </summary>
        private IObservable<bool> IsFetchingProfileSettings() =>
            _tordeniaDataService.CurrentFetchingDataType.Select(x => x == TORDENIADataType.AppData || x == TORDENIADataType.ProfileData).DistinctUntilChanged();

        private void InitShowNoCoversAvailableTextProperty(CompositeDisposable disposables)
        {
            // hasSize is true when the list holds zero items; CountChanged drives it.
            IObservable<bool> hasSize = _coverViewModels.CountChanged.Select(x => x == 0);

            // The text shows only for an empty list that is not loading. An empty list during a
            // fetch shows the progress indicator alone.
            Observable.CombineLatest(hasSize, this.WhenAnyValue(x => x.ShowsProgressIndicator), (x, y) => x && !y)
                      .ToPropertyEx(this, x => x.ShowsNoCoversAvailableText)
                      .DisposeWith(disposables);
        }

        private void InitCurrentCategoryNodeProperty(CompositeDisposable disposables)
        {
            // When a node with a different Id than the current one arrives, IsLoadingCovers goes
            // back to true before the property updates. The spinner then covers the gap until the
            // new covers are applied. The first node, with CurrentCategoryNode still null, does
            // not set it.
            IObservable<TreeNode<CoverCategory, long>> nodeObservable = GetCurrentCategoryNode()
                                                                        .DoWhere(x => CurrentCategoryNode != null && x.Id != CurrentCategoryNode.Id,
                                                                            _ =>
                                                                            {
                                                                                IsLoadingCovers = true;
                                                                            })
                                                                        .SubscribeOn(_bindingScheduler);

            // The current property value is passed as the initial value, so the property keeps it
            // until the repository emits.
            nodeObservable.ToPropertyEx(this, x => x.CurrentCategoryNode, CurrentCategoryNode).DisposeWith(disposables);
        }

        protected virtual IObservable<TreeNode<CoverCategory, long>> GetCurrentCategoryNode() =>
            _categoriesRepository.GetCurrentCategoryNode();

        private void HandleFetchingCoversPageOfCurrentCategory(CompositeDisposable disposables)
        {
            // Fires the page fetch only on a change between two distinct categories of the same
            // profile.
            this.WhenAnyValue(x => x.CurrentCategoryNode)
                .WhereNotNull()
                .DistinctUntilChanged((lhs, rhs) => lhs.Data.EqualsSafe(rhs.Data))
                .Buffer(2, 1)
                .Where(x => x[0].Data.ProfileId == x[1].Data.ProfileId)
                .Do(_ => { _resetCoversDueCategoryChange = true; })
                .Select(_ => FetchCoversPageOfCurrentCategoryCommand.Execute())
                .Switch()
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void HandleCategorySelection(CompositeDisposable disposables)
        {
            // Each selected node's SetCurrentCategoryNode disposable joins the start disposables,
            // so all of them stay alive until the view model stops.
            this.WhenAnyObservable(x => x.SelectedCategoryNodeSignals)
                .WhereNotNull()
                .SubscribeSafe(x => SetCurrentCategoryNode(x).DisposeWith(disposables))
                .DisposeWith(disposables);
        }

        protected virtual IDisposable SetCurrentCategoryNode(TreeNode<CoverCategory, long> node) => _categoriesRepository.SetCurrentCategoryNode(node);

        /// <summary>
        /// WhenAnyValue on ProfileSettings.CoverRatio also emits when the ProfileSettings object
        /// itself is replaced.
        /// </summary>
        private void InitCoverRatioProperty(CompositeDisposable disposables) =>
            _appSettingsRepository.WhenAnyValue(x => x.ProfileSettings.CoverRatio)
                                  .SubscribeOn(_bindingScheduler)
                                  .ToPropertyEx(this, x => x.CoverRatio)
                                  .DisposeWith(disposables);

        /// <summary>
        /// Category changes are throttled by ThrottleAfterFirst with a 500 ms window on the cell
        /// scheduler. Switch then drops the cover stream of the previous category. After each list
        /// is applied, IsLoadingCovers and the reset flag are cleared, in that order.
        /// </summary>
        private void InitCoverViewModelsProperty(CompositeDisposable disposables) =>
            this.WhenAnyValue(x => x.CurrentCategoryNode)
                .WhereNotNull()
                .ThrottleAfterFirst(TimeSpan.FromMilliseconds(500), _cellScheduler)
                .Select(_ => GetCovers())
                .Switch()
                .Do(HandleSetCoversIfNeeded)
                .Do(_ => { IsLoadingCovers = false; })
                .Do(_ => { _resetCoversDueCategoryChange = false; })
                .SubscribeSafe()
                .DisposeWith(disposables);

        protected virtual IObservable<IList<Cover>> GetCovers() =>
            _coversRepository.GetCoversBy(CurrentCategoryNode.Data, MainViewTab.Covers);

        private void HandleSetCoversIfNeeded(IList<Cover> covers)
        {
            // A non-empty list whose covers match the current items pairwise, ignoring last-opened
            // dates, is skipped so the cells are not rebuilt. An empty list always falls through
            // and clears the items.
            if (covers.Any() && covers.SequenceEqual(_coverViewModels.Items.Select(vm => vm.Cover), (lhs, rhs) => lhs.EqualsIgnoringLastOpenedDate(rhs)))
            {
                // No change, no need to update flickering anything
                return;
            }

            HandleSetCovers(covers);
        }

        private void HandleSetCovers(IList<Cover> covers)
        {
            // Resetting disposes the existing view models right away. The clear and re-add are
            // only scheduled on the main scheduler, so for a short time the list still holds
            // disposed items.
            if (ShouldResetCovers(covers))
            {
                DisposeCoverViewModels();
                SetCoverViewModels(covers);
            }
            else
            {
                AppendCoverViewModels(covers);
            }
        }

        /// <summary>
        /// !covers.Any() is checked before covers.Last(), so an empty list never reaches Last and
        /// resets instead. Any one of these cases rebuilds the list: a pending category change, an
        /// empty list, a different profile, or a last cover that belongs to the first page.
        /// </summary>
        protected virtual bool ShouldResetCovers(IList<Cover> covers) =>
            _resetCoversDueCategoryChange || !covers.Any() || IsCoversOfDifferentProfile(covers) ||
            _coversRepository.IsCoverOfFirstPage(covers.Last().Id, CurrentCategoryNode.Data);

        /// <summary>
        /// Compares the ProfileId of the first current item with the first incoming cover. An empty
        /// current list with incoming covers gives null versus an id, which counts as different and
        /// forces a reset.
        /// </summary>
        private bool IsCoversOfDifferentProfile(IList<Cover> covers) =>
            _coverViewModels.Items.FirstOrDefault()?.Cover.ProfileId != covers.FirstOrDefault()?.ProfileId;

        private void DisposeCoverViewModels()
        {
            foreach (ICoverViewModel item in _coverViewModels.Items)
            {
                item.Dispose();
            }
        }

        private void SetCoverViewModels(IEnumerable<Cover> covers)
        {
            // ToList inside TransformToCoverViewModels builds the view models once, here on the
            // calling thread, rather than inside the scheduled edit.
            IEnumerable<ICoverViewModel> viewModels = TransformToCoverViewModels(covers);
            // Edit applies Clear and AddRange as one batch, so subscribers get a single change set
            // instead of an empty list followed by the new items.
            _mainScheduler.Schedule(() => { _coverViewModels.Edit(x =>
                                            {
                                                x.Clear();
                                                x.AddRange(viewModels);
                                            });
                                          });
        }

        /// <summary>
        /// Each cover gets its own SelectableViewModel tied to the shared SelectionModeService. The
        /// index is the cover's position in the sequence passed in, starting at 0.
        /// </summary>
        private IEnumerable<ICoverViewModel> TransformToCoverViewModels(IEnumerable<Cover> covers) =>
            covers.Select((cover, index) => _coverViewModelFactory(cover,
                                                             index,
                                                             _selectableViewModelFactory(SelectionModeService, _cellScheduler))).ToList();

        private void AppendCoverViewModels(IEnumerable<Cover> covers)
        {
            // Covers whose Id is already shown are dropped, so a page that overlaps the current
            // items appends only the new ones. Indexes for these view models start again at 0
            // within the filtered sequence.
            IEnumerable<Cover> filteredCovers = covers.Except(_coverViewModels.Items.Select(x => x.Cover), (lhs, rhs) => lhs.Id == rhs.Id);
            IEnumerable<ICoverViewModel> viewModels = TransformToCoverViewModels(filteredCovers);
            _mainScheduler.Schedule(() => { _coverViewModels.AddRange(viewModels); });
        }

        private void InitShowsFilterFlapViewProperty(CompositeDisposable disposables)
        {
            IObservable<TreeNode<CoverCategory, long>> categoryNodeObservable = this.WhenAnyValue(x => x.CurrentCategoryNode).WhereNotNull();

            // Example: a root node with no children gives false, and so does any node once hidden
            // categories are enabled. A child node with the setting off gives true.
            Observable.CombineLatest(categoryNodeObservable,
                                     _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsHiddenCategoriesEnabled), Tuple.Create)
                      .Select(x => (!x.Item1.IsRoot || x.Item1.ChildNodes.Any()) && !x.Item2)
                      .SubscribeOn(_bindingScheduler)
                      .ToPropertyEx(this, x => x.ShowsFilterFlapView, ShowsFilterFlapView)
                      .DisposeWith(disposables);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            // The selection is read when Delete fires. Deletion and cancelling of selection mode
            // go ahead only when ShowDeleteEditionsDialogAsync returns true for that count.
            SelectionModeService.ActionWasExecuted.Where(x => x == SelectionMode.Delete)
                                .Select(_ => GetSelectedItems())
                                .Where(x => _userInteractionService.ShowDeleteEditionsDialogAsync(x.Count()))
                                .Do(x => DeleteEditionFiles(x, disposables))
                                .Do(_ => { SelectionModeService.Cancel(); })
                                .SubscribeSafe()
                                .DisposeWith(disposables);

            // SelectMany lets each share run to completion independently. CatchAndLogException
            // inside ShareCoverDynamicLinks keeps a failed share from ending this subscription.
            SelectionModeService.ActionWasExecuted.Where(x => x == SelectionMode.ShareDynamicLink)
                                .SelectMany(_ => ShareCoverDynamicLinks())
                                .Do(_ => { SelectionModeService.Cancel(); })
                                .SubscribeSafe()
                                .DisposeWith(disposables);

            SelectionModeService.ActionWasExecuted.Where(x => x == SelectionMode.ShareMail)
                                .SelectMany(_ => ShareCoverPdfUrls())
                                .Do(_ => { SelectionModeService.Cancel(); })
                                .SubscribeSafe()
                                .DisposeWith(disposables);
        }

        /// <summary>
        /// Snapshots the currently selected items with ToList, so later selection changes do not
        /// alter the result.
        /// </summary>
        private IList<ICoverViewModel> GetSelectedItems() => _coverViewModels.Items.Where(viewModel => viewModel.SelectableViewModel.IsSelected).ToList();

        /// <summary>
        /// Runs each view model's DeleteEditionFolder command. The subscription is tied to the
        /// activation disposables, so deactivation stops any deletes still running.
        /// </summary>
        private static void DeleteEditionFiles(IEnumerable<ICoverViewModel> coverViewModels, CompositeDisposable disposables) =>
            coverViewModels.ToObservable()
                           .SelectMany(x => x.DeleteEditionFolder.Execute())
                           .SubscribeSafe()
                           .DisposeWith(disposables);

        private IObservable<Unit> ShareCoverDynamicLinks() =>
            _sharingService.ShareCovers(GetSelectedItems().Select(x => x.Cover))
                           .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                           .CatchAndLogException();

        /// <summary>
        /// Defer builds the mail body at subscription time, from the selection as it is when
        /// ShareMail fires.
        /// </summary>
        private IObservable<Unit> ShareCoverPdfUrls() =>
            Observable.Defer(() => _emailService.ComposePlainAsync(body: GetPdfShareText()).ToObservable())
                      .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                      .CatchAndLogException();

        /// <summary>
        /// Example: covers "A" with url u1 and "B" with url u2 give "A:\nu1\n\nB:\nu2\n\n". No
        /// selection gives an empty body.
        /// </summary>
        private string GetPdfShareText() =>
            GetSelectedItems().Select(x => x.Cover)
                              .Select(x => x.Title + ":\n" + x.PdfUrl + "\n\n")
                              .Aggregate(string.Empty, (current, next) => current + next);

        public IDisposable SetClickedCoverIndexes(IObservable<int> clickedCoverIndexes)
        {
            var disposables = new CompositeDisposable();
            // Each index is looked up in a fresh snapshot of the items. An index outside the list
            // makes the List indexer throw.
            IObservable<ICoverViewModel> coverViewModels = clickedCoverIndexes.Select(x => _coverViewModels.Items.ToList()[x]);
            // In SelectionMode.None a click opens the cover's detail view. The navigation
            // disposable joins the returned composite, so it lives as long as the click
            // subscription.
            coverViewModels.Where(x => x.SelectableViewModel.SelectionMode == SelectionMode.None)
                           .SubscribeSafe(x =>
                           {
                               _navigationService.NavigateToCoverDetailView(x.Cover).DisposeWith(disposables);
                           })
                           .DisposeWith(disposables);

            // The index stream is subscribed twice, once here and once above, so each click is
            // split by mode. Clicks made in any other mode are forwarded to the selection service.
            SelectionModeService.SetClickedViewModels(coverViewModels.Select(x => x.SelectableViewModel).Where(x => x.SelectionMode != SelectionMode.None)).DisposeWith(disposables);
            // Disposing the returned composite ends both subscriptions and any navigations they
            // started.
            return disposables;
        }

        /// <summary>
        /// Long-clicks are passed on as their selectable view models; the returned disposable ends
        /// that forwarding.
        /// </summary>
        public IDisposable SetLongClickedCovers(IObservable<ICoverViewModel> longClickedCovers) =>
            SelectionModeService.SetLongClickedViewModels(longClickedCovers.Select(x => x.SelectableViewModel));

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cover view models still in the list are disposed after the base disposal, since the
            // list owns them.
            DisposeCoverViewModels();
        }
    }
}

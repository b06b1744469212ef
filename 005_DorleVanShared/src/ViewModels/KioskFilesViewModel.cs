/*
 * Keeps a paged list of kiosk files for the category chosen by the category selector and shows it
 * as item view models that stay in sync with the repository. Changes to the current category drive
 * three repository streams: the file list, the next-page flag and, when the category changes
 * within the same profile, a page fetch. Each new file list is diffed by Id against the shown
 * items, and that collection is changed only on the main scheduler. The progress, empty-text and
 * filter-flap flags are derived from the loading state, the fetch states and the app settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using Splat;
using DorleVan.Shared.ViewModels.Factories;

namespace DorleVan.Shared.ViewModels
{
    public sealed class KioskFilesViewModel : ViewModelBase, IKioskFilesViewModel
    {
        private readonly KioskFileItemViewModelFactory _kioskFileItemViewModelFactory;

        private readonly IPMXDataService _tordeniaDataService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IKioskFileCategorySelector _categorySelector;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IKioskFilesRepository _kioskFilesRepository;
        private readonly IScheduler _mainScheduler;

        /// <summary>
        /// Backing store for KioskFileItemViewModels; it is mutated only inside
        /// ApplyKioskFileItemViewModels.
        /// </summary>
        private readonly ObservableCollection<IKioskFileItemViewModel> _kioskFileItemViewModels;

        /// <summary>
        /// Only the category selector is required; each other dependency that is passed as null is
        /// resolved through the Splat Locator.
        /// </summary>
        public KioskFilesViewModel(
            IKioskFileCategorySelector categorySelector,
            KioskFileItemViewModelFactory kioskFileItemViewModelFactory = null,
            IPMXDataService tordeniaDataService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IKioskFilesRepository kioskFilesRepository = null,
            IScheduler mainScheduler = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Stays true until the first file list for a category arrives, so the progress
            // indicator shows before any data exists.
            IsLoadingArticles = true;

            _categorySelector = categorySelector;
            _kioskFileItemViewModelFactory = kioskFileItemViewModelFactory ?? CreateKioskFileItemViewModelFactory();

            _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _kioskFilesRepository = kioskFilesRepository ?? Locator.Current.GetService<IKioskFilesRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

            _kioskFileItemViewModels = new ObservableCollection<IKioskFileItemViewModel>();

            // The commands are created before Initialize because the page-fetch pipeline set up in
            // OnStart executes FetchKioskFilesPageOfCurrentCategoryCommand.
            InitCommands();

            Initialize();
        }

        private KioskFileItemViewModelFactory CreateKioskFileItemViewModelFactory()
        {
            // The default factory wraps each file in a plain KioskFileItemViewModel.
            return new KioskFileItemViewModelFactory(kioskFile =>
            {
                return new KioskFileItemViewModel(kioskFile);
            });
        }

        #region Commands

        private void InitCommands()
        {
            FetchKioskFilesPageOfCurrentCategoryCommand = ReactiveCommand.CreateFromObservable(FetchKioskFilesPageOfCurrentCategory);
            FetchNextKioskFilesPageCommand = ReactiveCommand.CreateFromObservable(FetchNextKioskFilesPage);
            FetchTORDENIADataCommand = ReactiveCommand.CreateFromObservable(FetchTORDENIAData);
        }

        /// <summary>
        /// Without a current category this completes at once with Observables.Unit. A failed fetch
        /// shows an error snackbar and then passes through CatchAndLogException, as the next-page
        /// fetch below does.
        /// </summary>
        private IObservable<Unit> FetchKioskFilesPageOfCurrentCategory() => CurrentCategory != null
            ? _kioskFilesRepository.FetchKioskFilesPageOfCategory(CurrentCategory!).DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(TORDENIADataType.KioskFiles), e)).CatchAndLogException()
            : Observables.Unit;

        // MARK: Fetch Next Page
        private IObservable<Unit> FetchNextKioskFilesPage() => CurrentCategory != null
            ? _kioskFilesRepository.FetchNextKioskFilesPageOfCategory(CurrentCategory!).DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(TORDENIADataType.KioskFiles), e)).CatchAndLogException()
            : Observables.Unit;

        /// <summary>
        /// Fetches the data for the profile Id held in the app settings. ToSignal reduces the
        /// result to Unit, so the command carries no payload.
        /// </summary>
        private IObservable<Unit> FetchTORDENIAData() => _tordeniaDataService
            .FetchData(_appSettingsRepository.ProfileSettings.Id)
            .ToSignal()
            .DoOnError(e => _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(TORDENIADataType.KioskFiles), e))
            .CatchAndLogException();

        #endregion

        /// <summary>
        /// Each subscription is added to the disposables, so all of them end together with that
        /// container.
        /// </summary>
        protected override void OnStart(CompositeDisposable disposables)
        {
            // This runs first because every later pipeline reads CurrentCategory.
            InitCurrentCategoryProperty(disposables);
            InitFetchingOfCurrentCategoriesKioskFilesPage(disposables);
            InitKioskFilesProperty(disposables);
            InitKioskFileItemViewModelsProperty(disposables);
            InitShowsProgressIndicatorProperty(disposables);
            InitShowsNoKioskFilesAvailableTextProperty(disposables);
            InitShowsFilterFlapViewProperty(disposables);
            InitHasNextKioskFilesPageProperty(disposables);
        }

        private void InitCurrentCategoryProperty(CompositeDisposable disposables)
        {
            _categorySelector
                .GetCurrentCategory()
                .ToPropertyEx(this, x => x.CurrentCategory)
                .DisposeWith(disposables);
        }

        private void InitFetchingOfCurrentCategoriesKioskFilesPage(CompositeDisposable disposables)
        {
            // Buffer(2, 1) pairs each category with the one before it. No fetch runs for the first
            // category, and none runs when the profile changes. For example, A(profile 1) then
            // B(profile 1) fetches, but B then C(profile 2) does not.
            this
                .WhenAnyValue(x => x.CurrentCategory)
                .WhereNotNull()
                .Buffer(2, 1)
                .Where(x => x[0].ProfileId == x[1].ProfileId)
                .SelectMany(_ => FetchKioskFilesPageOfCurrentCategoryCommand.Execute())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        #region KioskFiles

        [ObservableAsProperty] private IList<KioskFile> KioskFiles { get; }

        private void InitKioskFilesProperty(CompositeDisposable disposables)
        {
            // Switch drops the stream of the previous category, so a late list from an old
            // category can't overwrite the current one.
            this
                .WhenAnyValue(x => x.CurrentCategory)
                .WhereNotNull()
                .Select(_kioskFilesRepository.GetKioskFilesOfCategory)
                .Switch()
                .Do(_ => IsLoadingArticles = false)
                .Where(x => x != null && (!x.Any() || KioskFiles == null || !x.SequenceEqual(KioskFiles)))
                .ObserveOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.KioskFiles, KioskFiles ?? new List<KioskFile>())
                .DisposeWith(disposables);
        }

        #endregion

        #region KioskFileItemViewModels

        private void InitKioskFileItemViewModelsProperty(CompositeDisposable disposables)
        {
            // Each new KioskFiles value, including the initial empty list, is applied to the item
            // view models.
            this
                .WhenAnyValue(x => x.KioskFiles)
                .SubscribeSafe(ApplyKioskFileItemViewModels)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Diffs by Id against the shown view models. A file whose Id is kept but whose Equals
        /// differs gets a fresh view model in place of the old one. The lists are built and the
        /// collection is changed only on the main scheduler.
        /// </summary>
        private void ApplyKioskFileItemViewModels(IList<KioskFile> newFiles)
        {
            _mainScheduler.Schedule(
                () =>
                {
                    // The shown items, not KioskFiles, are the base for the diff. This keeps the
                    // diff correct even when several scheduled applications run in a row.
                    var oldFiles = KioskFileItemViewModels.Select(x => x.KioskFile).ToList();

                    // These are the new files whose Id is not shown yet.
                    var added = newFiles
                        .Where(n => oldFiles.All(o => o.Id != n.Id))
                        .Select(x => _kioskFileItemViewModelFactory(x))
                        .ToList();

                    // These are the shown items whose Id no longer appears in the new list.
                    var removed = oldFiles
                        .Where(o => newFiles.All(n => n.Id != o.Id))
                        .Select(x => _kioskFileItemViewModels.FirstOrDefault(y => y.KioskFile.Id == x.Id))
                        .WhereNotNull()
                        .ToList();

                    // A file counts as updated when its Id is kept but Equals reports a
                    // difference. For example, with old Ids {1,2} and new Ids {2,3} where 2
                    // changed, 1 is removed, 3 is added and 2 is replaced.
                    var updated = newFiles
                        .Where(n => oldFiles.Any(o => n.Id == o.Id && !o.Equals(n)))
                        .Select(x => _kioskFileItemViewModelFactory(x))
                        .ToList();

                    // Removals run before insertions, so each insert position is computed on the
                    // trimmed list.
                    removed.ForEach(x => _kioskFileItemViewModels.Remove(x));

                    // Each added item goes at the index FirstIndexOf returns for the first shown
                    // item published before it. This keeps the list newest first.
                    added.ForEach(x => _kioskFileItemViewModels.Insert(_kioskFileItemViewModels.FirstIndexOf(y => y.KioskFile.PublishedAt < x.KioskFile.PublishedAt), x));

                    // The old view model with the same Id is swapped for a fresh one built from
                    // the changed file.
                    updated.ForEach(x => _kioskFileItemViewModels.Replace(_kioskFileItemViewModels.FirstOrDefault(y => y.KioskFile.Id == x.KioskFile.Id), x));
                });
        }

        #endregion

        #region ShowsProgressIndicator

        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // CombineLatest emits only after all three sources have produced a value. After that
            // it is true while articles load, profile settings are fetched or the repository
            // fetches.
            this
                .WhenAnyValue(x => x.IsLoadingArticles)
                .CombineLatest(
                    IsFetchingProfileSettings(),
                    _kioskFilesRepository.IsFetchingData,
                    (isLoading, isFetching, isUpdating) => isLoading || isFetching || isUpdating)
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(
                    this,
                    x => x.ShowsProgressIndicator,
                    ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// This is true only while the data service fetches the Colors or SpecialConfig data type.
        /// DistinctUntilChanged suppresses repeats of the same value.
        /// </summary>
        private IObservable<bool> IsFetchingProfileSettings() => _tordeniaDataService
            .CurrentFetchingDataType
            .Select(x => x == TORDENIADataType.Colors || x == TORDENIADataType.SpecialConfig)
            .DistinctUntilChanged();

        #endregion

        #region ShowsNoKioskFilesAvailableText

        [ObservableAsProperty] public bool ShowsNoKioskFilesAvailableText { get; }

        private void InitShowsNoKioskFilesAvailableTextProperty(CompositeDisposable disposables)
        {
            // The empty text shows only when there are no files and no progress indicator. This
            // keeps it hidden while a fetch may still deliver files.
            this
                .WhenAnyValue(x => x.KioskFiles, x => x.ShowsProgressIndicator, (f, s) => !f.Any() && !s)
                .ToPropertyEx(this, x => x.ShowsNoKioskFilesAvailableText)
                .DisposeWith(disposables);
        }

        #endregion

        #region ShowsFilterFlapView

        [ObservableAsProperty] public bool ShowsFilterFlapView { get; }

        private void InitShowsFilterFlapViewProperty(CompositeDisposable disposables)
        {
            // The flap is hidden for a category whose Id is int.MinValue and whenever hidden
            // categories are enabled in the branding settings.
            this
                .WhenAnyValue(x => x.CurrentCategory)
                .WhereNotNull()
                .CombineLatest(
                    _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsHiddenCategoriesEnabled),
                    Tuple.Create)
                .Select(x => x.Item1.Id != int.MinValue && !x.Item2)
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.ShowsFilterFlapView)
                .DisposeWith(disposables);
        }

        #endregion

        #region HasNextKioskFilesPage

        [ObservableAsProperty] public bool HasNextKioskFilesPage { get; }

        private void InitHasNextKioskFilesPageProperty(CompositeDisposable disposables)
        {
            // Switch keeps only the next-page stream of the latest category.
            this
                .WhenAnyValue(x => x.CurrentCategory)
                .WhereNotNull()
                .Select(x => _kioskFilesRepository.HasNextKioskFilesPage(x))
                .Switch()
                .ToPropertyEx(this, x => x.HasNextKioskFilesPage)
                .DisposeWith(disposables);
        }

        #endregion

        [ObservableAsProperty] public KioskFileCategory CurrentCategory { get; }

        /// <summary>
        /// This is written in the constructor and in the KioskFiles pipeline, and read by the
        /// progress indicator.
        /// </summary>
        [Reactive] private bool IsLoadingArticles { get; set; }

        /// <summary>
        /// The collection is exposed as an IList, so callers can modify it; within this class it is
        /// changed only through ApplyKioskFileItemViewModels.
        /// </summary>
        public IList<IKioskFileItemViewModel> KioskFileItemViewModels => _kioskFileItemViewModels;

        #region Commands

        public ReactiveCommand<Unit, Unit> FetchKioskFilesPageOfCurrentCategoryCommand { get; private set; }

        /// <summary>
        /// Loads the following page of the current category. Its availability is reflected by
        /// HasNextKioskFilesPage.
        /// </summary>
        public ReactiveCommand<Unit, Unit> FetchNextKioskFilesPageCommand { get; private set; }

        /// <summary>
        /// Refreshes the profile data through the data service; errors are reported the same way as
        /// for the page fetches.
        /// </summary>
        public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; private set; }

        #endregion
    }
}

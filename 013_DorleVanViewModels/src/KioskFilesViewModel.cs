/*
 * Keeps a list of kiosk file item view models in step with the kiosk files of the current
 * category, and exposes commands that fetch pages of those files or the profile's TORDENIA data.
 * Construction creates the commands; OnStart then wires the reactive pipelines, starting with
 * CurrentCategory because the page-fetching trigger and the filter flap flag read it. Each change
 * to KioskFiles is diffed by Id against the shown items on the main scheduler, so the bound
 * collection is only changed there. The progress and filter flap flags combine local state with
 * repository and service observables.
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
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Localization;
using DorleVan.Models.Categories;
using DorleVan.Models.KioskFiles;
using DorleVan.Models.TORDENIA;
using DorleVan.Models.Settings;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.ViewModels
{
    public sealed partial class KioskFilesViewModel : ViewModelBase, IKioskFilesViewModel
    {
        #region -- Private Members --

        private readonly KioskFileItemViewModelFactory _kioskFileItemViewModelFactory;
        private readonly IPMXDataService _tordeniaDataService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IKioskFileCategoriesRepository _categoriesRepository;
        private readonly IKioskFilesRepository _kioskFilesRepository;
        /// <summary>
        /// Scheduler that every change to _kioskFileItemViewModels runs on.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Scheduler also passed to the base class; the two flag pipelines subscribe on it.
        /// </summary>
        private readonly IScheduler _bindingScheduler;
        /// <summary>
        /// Backing list that the diff in ApplyKioskFileItemViewModels edits in place;
        /// KioskFileItemViewModels hands out this same instance.
        /// </summary>
        private readonly ObservableCollection<IKioskFileItemViewModel> _kioskFileItemViewModels;

        #endregion

        #region -- Public Properties --

        [Reactive]
        private bool IsLoadingArticles { get; set; }

        [ObservableAsProperty]
        private IList<KioskFile> KioskFiles { get; }

        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty]
        public bool ShowsFilterFlapView { get; }

        [ObservableAsProperty]
        public KioskFileCategory CurrentCategory { get; }

        public IList<IKioskFileItemViewModel> KioskFileItemViewModels => _kioskFileItemViewModels;

        public ReactiveCommand<Unit, Unit> FetchKioskFilesPageOfCurrentCategoryCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> FetchNextKioskFilesPageCommand { get; private set; }

        public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; private set; }

        #endregion

        #region -- Constructors --

        public KioskFilesViewModel(
            KioskFileItemViewModelFactory kioskFileItemViewModelFactory,
            IPMXDataService tordeniaDataService,
            IUserInteractionService userInteractionService,
            IAppSettingsRepository appSettingsRepository,
            IKioskFileCategoriesRepository categoriesRepository,
            IKioskFilesRepository kioskFilesRepository,
            IScheduler mainScheduler,
            IScheduler bindingScheduler)
            : base(bindingScheduler)
        {
            // Starts as true, so the progress indicator is on as soon as that pipeline first
            // emits.
            IsLoadingArticles = true;
            
            _kioskFileItemViewModelFactory = kioskFileItemViewModelFactory;
            _tordeniaDataService = tordeniaDataService;
            _userInteractionService = userInteractionService;
            _appSettingsRepository = appSettingsRepository;
            _categoriesRepository = categoriesRepository;
            _kioskFilesRepository = kioskFilesRepository;
            _mainScheduler = mainScheduler;
            _bindingScheduler = bindingScheduler;

            _kioskFileItemViewModels = new ObservableCollection<IKioskFileItemViewModel>();

            // Commands are created before Initialize so that anything Initialize sets up already
            // finds them assigned.
            InitCommands();

            Initialize();
        }

        private void InitCommands()
        {
            FetchKioskFilesPageOfCurrentCategoryCommand = ReactiveCommand.CreateFromObservable(
                FetchKioskFilesPageOfCurrentCategory);

            FetchNextKioskFilesPageCommand = ReactiveCommand.CreateFromObservable(
                FetchNextKioskFilesPage);

            FetchTORDENIADataCommand = ReactiveCommand.CreateFromObservable(
                () => FetchTORDENIAData());
        }

        private IObservable<Unit> FetchKioskFilesPageOfCurrentCategory()
        {
            // With no current category nothing is requested and Observables.Unit is returned in
            // its place. A fetch error is handed to the error snackbar and then to
            // CatchAndLogException, so the command's observable is not ended by a failed request.
            return CurrentCategory != null
                ? _kioskFilesRepository
                    .FetchKioskFilesPageOfCategory(CurrentCategory)
                    .DoOnError(
                        e => _userInteractionService
                            .ShowErrorSnackbarAsync(
                                Translations.toast_error_data_update_failed
                                    .WithParams(TORDENIADataType.KioskFiles),
                                e))
                    .CatchAndLogException()
                : Observables.Unit;
        }

        private IObservable<Unit> FetchNextKioskFilesPage()
        {
            // Same guard and error path as the first-page fetch, but asks the repository for the
            // next page of the current category.
            return CurrentCategory != null
                ? _kioskFilesRepository
                    .FetchNextKioskFilesPageOfCategory(CurrentCategory)
                    .DoOnError(
                        e => _userInteractionService
                            .ShowErrorSnackbarAsync(
                                Translations.toast_error_data_update_failed
                                    .WithParams(TORDENIADataType.KioskFiles),
                                e))
                    .CatchAndLogException()
                : Observables.Unit;
        }

        private IObservable<Unit> FetchTORDENIAData()
        {
            // The profile Id is read from the settings each time the command runs, not once at
            // construction; ToSignal turns the service's result into the Unit that the command
            // declares.
            return _tordeniaDataService
                .FetchData(_appSettingsRepository.ProfileSettings.Id)
                .ToSignal()
                .DoOnError(
                    e => _userInteractionService
                        .ShowErrorSnackbarAsync(
                            Translations.toast_error_data_update_failed
                                .WithParams(TORDENIADataType.KioskFiles),
                            e))
                .CatchAndLogException();
        }

        #endregion

        #region -- Overrides --

        protected override void OnStart(CompositeDisposable disposables)
        {
            // Runs first because CurrentCategory must be backed by the repository before the
            // page-fetching and filter flap pipelines observe it.
            InitCurrentCategoryProperty(disposables);
            InitFetchingOfCurrentCategoriesKioskFilesPage(disposables);
            InitKioskFilesProperty(disposables);
            InitKioskFileItemViewModelsProperty(disposables);
            InitShowsProgressIndicatorProperty(disposables);
            InitShowsFilterFlapViewProperty(disposables);
        }

        private void InitCurrentCategoryProperty(CompositeDisposable disposables)
        {
            _categoriesRepository.GetCurrentCategory()
                .ToPropertyEx(this, x => x.CurrentCategory)
                .DisposeWith(disposables);
        }

        private void InitFetchingOfCurrentCategoriesKioskFilesPage(CompositeDisposable disposables)
        {
            // Buffer(2, 1) yields overlapping pairs of consecutive non-null categories, so the
            // first category on its own triggers no fetch. Example: A (profile 1) then B (profile
            // 1) gives [A, B] and fetches; a later C (profile 2) gives [B, C] and does not.
            this.WhenAnyValue(x => x.CurrentCategory).WhereNotNull()
                .Buffer(2, 1)
                .Where(x => x[0].ProfileId == x[1].ProfileId)
                .SelectMany(_ => FetchKioskFilesPageOfCurrentCategoryCommand.Execute())
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        private void InitKioskFileItemViewModelsProperty(CompositeDisposable disposables)
        {
            this
                .WhenAnyValue(x => x.KioskFiles)
                .SubscribeSafe(ApplyKioskFileItemViewModels)
                .DisposeWith(disposables);
        }

        private void ApplyKioskFileItemViewModels(IList<KioskFile> newFiles)
        {
            // Work is queued on the main scheduler, and the three queries below are lazy, so they
            // are evaluated only inside their ForEach calls.
            _mainScheduler.Schedule(() =>
            {
                var oldFiles = KioskFileItemViewModels
                    .Select(x => x.KioskFile)
                    .ToList();

                // The shown files are read inside the scheduled action, so a diff always sees the
                // changes of the one scheduled before it.
                var added = newFiles
                    .Where(n => oldFiles.All(o => o.Id != n.Id))
                    .Select(x => _kioskFileItemViewModelFactory.Invoke(x));

                // Files whose Id is gone from the new list are mapped back to their current view
                // models; WhereNotNull drops any Id with no matching item.
                var removed = oldFiles
                    .Where(o => newFiles.All(n => n.Id != o.Id))
                    .Select(x => _kioskFileItemViewModels.FirstOrDefault(
                        y => y.KioskFile.Id == x.Id))
                    .WhereNotNull();

                // A file counts as updated when its Id is already shown but Equals on KioskFile
                // reports a difference; the factory makes a fresh view model for it.
                var updated = newFiles
                    .Where(n => oldFiles.Any(o => n.Id == o.Id && !o.Equals(n)))
                    .Select(x => _kioskFileItemViewModelFactory.Invoke(x));

                // Removals come first so that the insert positions computed next ignore items that
                // are leaving.
                removed.ForEach(
                    x => _kioskFileItemViewModels.Remove(x));
                // Each new item goes before the first shown item published earlier than it,
                // keeping newest first. Example: items published on days 9 and 3; a new file from
                // day 5 is inserted at index 1.
                added.ForEach(
                    x => _kioskFileItemViewModels.Insert(
                        _kioskFileItemViewModels.FirstIndexOf(
                            y => y.KioskFile.PublishedAt < x.KioskFile.PublishedAt), x));
                // An updated item takes the place of the old view model with the same Id, so its
                // position is not recomputed.
                updated.ForEach(
                    x => _kioskFileItemViewModels.Replace(
                        _kioskFileItemViewModels.FirstOrDefault(
                            y => y.KioskFile.Id == x.KioskFile.Id), x));
            });
        }

        private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // Shows progress while any of the three flags is true; CombineLatest emits only once
            // every source has produced a value, and the current property value is the initial one
            // until then.
            this
                .WhenAnyValue(x => x.IsLoadingArticles)
                .CombineLatest(
                    IsFetchingProfileSettings(),
                    _kioskFilesRepository.IsFetchingData,
                    (isLoading, isFetching, isUpdating) => isLoading | isFetching | isUpdating)
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator, ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        private IObservable<bool> IsFetchingProfileSettings()
        {
            // Counts as profile fetching only for the All and Profile data types;
            // DistinctUntilChanged passes on only real changes of that result.
            return _tordeniaDataService.CurrentFetchingDataType
                .Select(x => x == TORDENIADataType.All || x == TORDENIADataType.Profile)
                .DistinctUntilChanged();
        }

        private void InitShowsFilterFlapViewProperty(CompositeDisposable disposables)
        {
            // The flap is shown only when the category Id is not int.MinValue and hidden
            // categories are disabled. Example: category Id 7 with IsHiddenCategoriesEnabled false
            // gives true; set it to true and the result is false.
            this
                .WhenAnyValue(x => x.CurrentCategory)
                .WhereNotNull()
                .CombineLatest(
                    _appSettingsRepository.WhenAnyValue(
                        x => x.BrandingSettings.IsHiddenCategoriesEnabled),
                    (c, isEnabled) => Tuple.Create(c, isEnabled))
                .Select(x => x.Item1.Id != int.MinValue &&
                             !x.Item2)
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.ShowsFilterFlapView)
                .DisposeWith(disposables);
        }

        #endregion
    }
}

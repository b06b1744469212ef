/*
 * Shows the covers that are already downloaded, reusing the CoversViewModel pipeline but switching
 * off its category, paging and filter features. The current category is a single empty node, both
 * fetch hooks finish at once with one Unit, and every list from the repository replaces the shown
 * covers. Lists are passed on only while the view is active.
 */
namespace DorleVan.Shared.ViewModels
{
    using DorleVan.Shared.Models.Categories;
    using DorleVan.Shared.Models.Covers;
    using DorleVan.Shared.Services.Email;
    using DorleVan.Shared.Services.Navigation;
    using DorleVan.Shared.Services.TORDENIA;
    using DorleVan.Shared.Services.Selection;
    using DorleVan.Shared.Services.Sharing;
    using DorleVan.Shared.Services.UserInteraction;
    using DorleVan.Shared.ViewModels;
    using DorleVan.Shared.ViewModels.Factories;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Linq;
    using Repositories;
    using System.Reactive.Concurrency;

    public class DownloadedCoversViewModel : CoversViewModel, IDownloadedCoversViewModel
    {
        #region Initialization

        /// <summary>
        /// The base receives null as its first argument; all other dependencies pass through
        /// unchanged.
        /// </summary>
        public DownloadedCoversViewModel(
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
            IScheduler bindingScheduler = null)
            : base(
                null,
                coverViewModelFactory,
                selectableViewModelFactory,
                selectionModeService,
                emailService,
                navigationService,
                userInteractionService,
                tordeniaDataService,
                sharingService,
                appSettingsRepository,
                coversRepository,
                cellScheduler,
                mainScheduler,
                bindingScheduler
            )
        {
        }

        #endregion


        #region Main Functions

        protected override IObservable<TreeMenuView.Shared.Models.TreeNode<CoverCategory, long>> GetCurrentCategoryNode()
        {
            return Observable.Return(new TreeMenuView.Shared.Models.TreeNode<CoverCategory, long>(new CoverCategory()));
        }


        protected override IObservable<IList<Cover>> GetCovers()
        {
            // The flag starts as true so covers show before the first activation signal; Activated
            // is mapped with ToTrue and Deactivated with ToFalse.
            var viewDidActivate = Observable.Merge(Activator.Activated.ToTrue(), Activator.Deactivated.ToFalse())
                .StartWith(true);

            // CombineLatest re-pairs the latest list whenever the flag changes. Example: list A
            // arrives while active and passes; on deactivation (A, false) is dropped; list B
            // arrives while inactive and (B, false) is dropped; on reactivation (B, true) passes,
            // so the view catches up with B.
            return _coversRepository.GetDownloadedCovers()
                .CombineLatest(viewDidActivate, Tuple.Create)
                .Where(x => x.Item2)
                .Select(x => x.Item1);
        }


        protected override bool ShouldResetCovers(
            IList<Cover> covers)
        {
            // Every emitted list replaces the current covers instead of being added to them.
            return true;
        }


        protected override IObservable<Unit> FetchCoversPageOfCurrentCategory()
        {
            // The repository delivers downloaded covers as a whole list, so there is no page to
            // fetch.
            return Observables.Unit;
        }


        protected override IObservable<Unit> FetchNextCoversPage()
        {
            return Observables.Unit;
        }


        protected override IObservable<bool> ShouldShowProgressIndicator()
        {
            // The indicator follows IsLoadingCovers and nothing else.
            return this.WhenAnyValue(x => x.IsLoadingCovers);
        }


        public override bool ShowsFilterFlapView => false;

        #endregion
    }
}

/*
 * Shows the covers already downloaded to the device by filling in the hooks of CoversViewModel.
 * Covers come straight from the repository's downloaded list rather than from a category. For that
 * reason the category node is a placeholder, paging does nothing and the filter flap is hidden. A
 * list is passed on only while the view is active, and each list replaces the previous one.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using TreeMenuView.Shared.Models;

namespace DorleVan.ViewModels
{
	public class DownloadedCoversViewModel : CoversViewModel, IDownloadedCoversViewModel
	{
		public DownloadedCoversViewModel(
			CoverViewModelFactory? coverViewModelFactory = null,
			SelectableViewModelFactory? selectableViewModelFactory = null,
			ISelectionModeService? selectionModeService = null,
			IEmailService? emailService = null,
			INavigationService? navigationService = null,
			IUserInteractionService? userInteractionService = null,
			IPMXDataService? tordeniaDataService = null,
			ISharingService? sharingService = null,
			IAppSettingsRepository? appSettingsRepository = null,
			ICoverCategoriesRepository? categoriesRepository = null,
			ICoversRepository? coversRepository = null,
			IEditionsRepository? editionsRepository = null,
			IScheduler? cellScheduler = null,
			IScheduler? mainScheduler = null,
			IScheduler? bindingScheduler = null) :
			base(
				coverViewModelFactory,
				selectableViewModelFactory,
				selectionModeService,
				emailService,
				navigationService,
				userInteractionService,
				tordeniaDataService,
				sharingService,
				appSettingsRepository,
				categoriesRepository,
				coversRepository,
				editionsRepository,
				cellScheduler,
				mainScheduler,
				bindingScheduler)
		{
		}

		protected override IObservable<TreeNode<CoverCategory, long>> GetCurrentCategoryNode()
		{
			// A single node wrapping a new CoverCategory, since no category tree is walked here.
			return Observable.Return(new TreeNode<CoverCategory, long>(new CoverCategory()));
		}

		protected override IObservable<IList<Cover>> GetCovers()
		{
			// Starts as true so that covers pass before the first activation signal arrives.
			var isActive = Observable.Merge(
					Activator.Activated.ToTrue(),
					Activator.Deactivated.ToFalse())
				.StartWith(true);

			// CombineLatest re-pairs the latest list whenever activation changes. For example,
			// list A arrives while active and passes. After deactivation, list B arrives and is
			// dropped. On reactivation (B, true) is emitted, so the view catches up once.
			return _coversRepository.GetDownloadedCovers()
				.CombineLatest(isActive, Tuple.Create)
				.Where(x => x.Item2)
				.Select(x => x.Item1);
		}

		protected override bool ShouldResetCovers(IList<Cover> covers)
		{
			// Every emitted list is the complete downloaded set, so it replaces the shown covers
			// instead of being appended.
			return true;
		}

		protected override IObservable<Unit> FetchCoversPageOfCurrentCategory()
		{
			// There is nothing to page: the repository delivers the whole list, so both fetch
			// hooks only emit Observables.Unit.
			return Observables.Unit;
		}

		protected override IObservable<Unit> FetchNextCoversPage()
		{
			return Observables.Unit;
		}

		protected override IObservable<bool> ShouldShowProgressIndicator()
		{
			// The indicator follows IsLoadingCovers alone.
			return this.WhenAnyValue(x => x.IsLoadingCovers);
		}

		public override bool ShowsFilterFlapView => false;
	}
}

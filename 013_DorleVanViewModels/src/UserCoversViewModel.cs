/*
 * Specializes CoversViewModel for the user covers tab. The constructor only forwards its
 * dependencies. Each override redirects category-node and cover-page calls to the user-covers
 * repository methods, passing MainViewTab.UserCovers wherever the repository takes a tab.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;
using ReactiveUI;
using TreeMenuView.Shared.Models;

namespace DorleVan.ViewModels
{
	public sealed class UserCoversViewModel : CoversViewModel, IUserCoversViewModel
	{
		/// <summary>
		/// Every parameter is optional and is passed through unchanged in the same order, so null
		/// handling is left to CoversViewModel.
		/// </summary>
		public UserCoversViewModel
		(
			CoverViewModelFactory coverViewModelFactory = null,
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
			IScheduler bindingScheduler = null
		) : base(coverViewModelFactory, selectableViewModelFactory, selectionModeService, emailService, navigationService, userInteractionService, tordeniaDataService, sharingService, appSettingsRepository, categoriesRepository, coversRepository, editionsRepository, cellScheduler, mainScheduler, bindingScheduler)
		{
		}

		protected override IObservable<TreeNode<CoverCategory, long>> GetCurrentCategoryNode()
		{
			return _categoriesRepository
				.GetCurrentUserCoversCategoryNode();
		}

		protected override IObservable<IList<Cover>> GetCovers()
		{
			// CurrentCategoryNode.Data is read at call time, so the covers follow whichever node
			// is current then. The query is scoped to the UserCovers tab.
			return _coversRepository
				.GetCoversBy
				(
					CurrentCategoryNode.Data,
					MainViewTab.UserCovers
				);
		}

		protected override IDisposable SetCurrentCategoryNode(TreeNode<CoverCategory, long> node)
		{
			// The returned IDisposable comes straight from the repository, and the caller owns it.
			return _categoriesRepository
				.SetCurrentUserCoversCategoryNode(node);
		}

		protected override IObservable<Unit> FetchCoversPageOfCurrentCategory()
		{
			// Like GetCovers, this page fetch uses the node that is current when it is called.
			return _coversRepository
				.FetchCoversPageBy(CurrentCategoryNode.Data, MainViewTab.UserCovers);
		}

		protected override IObservable<Unit> FetchNextCoversPage()
		{
			// It uses the same node and tab scoping as the first-page fetch above.
			return _coversRepository
				.FetchNextCoversPageBy(CurrentCategoryNode.Data, MainViewTab.UserCovers);
		}
	}
}

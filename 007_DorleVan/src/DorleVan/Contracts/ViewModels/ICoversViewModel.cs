/*
 * Backs the covers tab with progress, empty-state and filter-flap flags, a cover ratio, the
 * current category node, cover view models in a DynamicData observable list, and the shared
 * selection service. Category selections arrive through a write-only observable. Clicks and long
 * clicks are attached by methods that return IDisposable subscriptions. Two commands fetch the
 * current category's page and the next page.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;

using DynamicData;

using DorleVan.Contracts.Services.Selection;
using DorleVan.Models.Categories;

using ReactiveUI;

using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.ViewModels
{
    public interface ICoversViewModel : IReactiveObject, IMainTabViewModel
    {
        bool ShowsProgressIndicator { get; }

        bool ShowsNoCoversAvailableText { get; }

        bool ShowsFilterFlapView { get; }


        float CoverRatio { get; }


        TreeNode<CoverCategory, long> CurrentCategoryNode { get; }


        IObservableList<ICoverViewModel> CoverViewModels { get; }

        ISelectionModeService SelectionModeService { get; }


        IObservable<TreeNode<CoverCategory, long>> SelectedCategoryNodeSignals { set; }


        ReactiveCommandBase<Unit, Unit> FetchCoversPageOfCurrentCategoryCommand { get; }

        ReactiveCommandBase<Unit, Unit> FetchNextCoversPageCommand { get; }


        IDisposable SetClickedCoverIndexes(IObservable<int> clickedCoverIndexes);

        IDisposable SetLongClickedCovers(IObservable<ICoverViewModel> longClickedCovers);


        Task SetShouldAskForStorageLimitVerificationAsync(bool shouldAsk);
    }
}

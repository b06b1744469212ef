/*
 * Contract for the app's main screen: tabs, the promotion carousel with its ratio, the shop logo
 * and drawer settings, plus commands for the navigation targets and account actions. The view
 * feeds the selected tab in through the set-only SelectedTabIndex stream, while JumpToTabIndexes
 * is a stream the view reads tab indexes from. Selection mode for the screen is reached through
 * SelectionModeService.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Models;
using DorleVan.Models.Settings;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IMainViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        void TrackKioskOpenNavigationEvent();
        IObservable<int> SelectedTabIndex { set; }

        bool ShowsProgressIndicator { get; }
        bool ShowsPromotionCarousel { get; }
        bool ShowsSearchIcon { get; }
        float PromotionCarouselRatio { get; }
        string ShopLogoUrl { get; }

        ISelectionModeService SelectionModeService { get; }
        IList<MainViewTab> Tabs { get; }
        DrawerSettings DrawerSettings { get; }

        IObservable<int> JumpToTabIndexes { get; }

        /// <summary>
        /// An interaction needs a view-side handler to complete, and since both input and output
        /// are Unit, only its completion matters.
        /// </summary>
        Interaction<Unit, Unit> HelpForRemoveEditionInteraction { get; }

        ReactiveCommandBase<Unit, Unit> NavigateToPurchaseViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToVoucherViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToSettingsCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToHelpCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToImprintViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToGeneralLinksViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToStaticHtmlViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml2ViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml3ViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml4ViewCommand { get; }
        /// <summary>
        /// Unlike the other navigation commands, this one yields an IDisposable, which the caller
        /// then owns.
        /// </summary>
        ReactiveCommandBase<Unit, IDisposable> NavigateToMainSearchViewCommand { get; }
        ReactiveCommandBase<Unit, Unit> HandleSignInNavigationItemTapCommand { get; }
        ReactiveCommandBase<Unit, Unit> RestorePurchasesCommand { get; }
        ReactiveCommandBase<Unit, Unit> ShareAppCommand { get; }
    }
}

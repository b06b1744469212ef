/*
 * Defines the contract for the app's main screen. It exposes tabs, drawer settings, promotion and
 * search visibility, an optional selection service and a help interaction. It also holds one
 * command per drawer destination or action. Tab switching runs both ways: SelectedTabIndex takes
 * index streams in, and JumpToTabIndexes emits indexes out.
 */
using Tab = DorleVan.Shared.Models.Tabs.Tab;
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Services.Selection;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IMainViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public void TrackKioskOpenNavigationEvent();

    public IObservable<int> SelectedTabIndex { set; } // For programmatical tab selection from code

    public bool ShowsProgressIndicator { get; }

    public bool ShowsPromotionCarousel { get; }

    public bool ShowsSearchIcon { get; }

    public bool IsTabsAllCaps { get; }

    public float PromotionCarouselRatio { get; }

    public string? ShopLogoUrl { get; }

    /// <summary>
    /// Nullable, so selection features should be bound only when a service is present.
    /// </summary>
    public ISelectionModeService? SelectionModeService { get; }

    public IEnumerable<SelectionMode> CoverSelectionActions { get; }

    public IList<Tab> Tabs { get; }

    public DrawerSettings DrawerSettings { get; }

    /// <summary>
    /// A get-only stream of tab indexes that the view observes to switch tabs.
    /// </summary>
    public IObservable<int> JumpToTabIndexes { get; }

    /// <summary>
    /// This is a ReactiveUI Interaction: the view registers a handler, and the view model awaits
    /// its Unit reply.
    /// </summary>
    public Interaction<Unit, Unit> HelpForRemoveEditionInteraction { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToPurchaseViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToVoucherViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToSettingsCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToHelpCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToImprintViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToGeneralLinksViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToProductsViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtmlViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml2ViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml3ViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> NavigateToStaticHtml4ViewCommand { get; }

    /// <summary>
    /// Unlike the other navigation commands, each run returns an IDisposable, which the caller
    /// owns.
    /// </summary>
    public ReactiveCommandBase<Unit, IDisposable> NavigateToMainSearchViewCommand { get; }

    public ReactiveCommandBase<Unit, Unit> HandleSignInNavigationItemTapCommand { get; }

    public ReactiveCommandBase<Unit, Unit> RestorePurchasesCommand { get; }

    public ReactiveCommandBase<Unit, Unit> ShareAppCommand { get; }
}

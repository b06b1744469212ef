/*
 * Defines the view-model contract for the covers tab. The view reads flags, the cover ratio, the
 * current category node and a live list of cover view models. It pushes in category selections and
 * clicks, and it runs paging commands.
 */
using DynamicData;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Selection;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels;

public interface ICoversViewModel : IReactiveObject, IEnableLogger, IMainTabViewModel
{
    public bool ShowsProgressIndicator { get; }

    public bool ShowsNoCoversAvailableText { get; }

    public bool ShowsFilterFlapView { get; }

    public float CoverRatio { get; }

    public TreeNode<CoverCategory, long>? CurrentCategoryNode { get; }

    public IObservableList<ICoverViewModel> CoverViewModels { get; }

    public ISelectionModeService SelectionModeService { get; }

    /// <summary>
    /// Set-only: category node selections arrive as a stream from outside.
    /// </summary>
    public IObservable<TreeNode<CoverCategory, long>> SelectedCategoryNodeSignals { set; }

    /// <summary>
    /// Fetches the first page for the current category, while FetchNextCoversPageCommand continues
    /// paging.
    /// </summary>
    public ReactiveCommandBase<Unit, Unit> FetchCoversPageOfCurrentCategoryCommand { get; }

    public ReactiveCommandBase<Unit, Unit> FetchNextCoversPageCommand { get; }

    public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; }

    /// <summary>
    /// Takes the view's stream of clicked indexes and returns an IDisposable that the caller owns.
    /// </summary>
    public IDisposable SetClickedCoverIndexes(IObservable<int> clickedCoverIndexes);

    public IDisposable SetLongClickedCovers(IObservable<ICoverViewModel> longClickedCovers);
}

/*
 * Defines the contract for a category tree filter in which the view reads and sets the current
 * node and pushes node selections in as a stream.
 */
using DorleVan.Shared.Models.Categories;
using ReactiveUI;
using Splat;
using System;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels;

public interface ICoversFilterViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public TreeNode<CoverCategory, long> CurrentNode { get; set; }

    public bool HasReachedLastNode { get; }

    public IObservable<TreeNode<CoverCategory, long>> SelectedNode { get; set; }
}

/*
 * Unlike the article filter, CurrentNode and SelectedNode are both readable and writable here.
 */
using System;

using DorleVan.Models.Categories;

using ReactiveUI;

using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.ViewModels
{
    public interface ICoversFilterViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        TreeNode<CoverCategory, long> CurrentNode { get; set; }

        bool HasReachedLastNode { get; }

        IObservable<TreeNode<CoverCategory, long>> SelectedNode { get; set; }
    }
}

/*
 * Category tree filter contract exposing the current node, taking a stream of selected nodes and
 * flagging whether the last node is reached.
 */
using DorleVan.Models.Categories;

using ReactiveUI;

using System;
using System.Reactive;

using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.ViewModels
{
    public interface IKioskFilesFilterViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        TreeNode<KioskFileCategory, long> CurrentNode { get; }
        IObservable<TreeNode<KioskFileCategory, long>> SelectedNode { set; }
        bool HasReachedLastNode { get; }
    }
}

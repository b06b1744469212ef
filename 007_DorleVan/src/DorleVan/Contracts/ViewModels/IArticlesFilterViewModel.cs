/*
 * Holds the current node of an article category tree and whether the last node is reached.
 * Selected nodes are fed in through a write-only observable.
 */
using System;

using DorleVan.Models.Categories;

using ReactiveUI;

using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.ViewModels
{
    public interface IArticlesFilterViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        TreeNode<ArticleCategory, long> CurrentNode { get; }

        bool HasReachedLastNode { get; }

        IObservable<TreeNode<ArticleCategory, long>> SelectedNode { set; }
    }
}

/*
 * Article category filter view model: it exposes the current tree node and a last-node flag, and
 * receives selected nodes through a write-only observable.
 */
using System;
using ReactiveUI;
using DorleVan.Shared.Models.Categories;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels
{
    public interface IArticlesFilterViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {

        TreeNode<ArticleCategory, long> CurrentNode { get; }

        bool HasReachedLastNode { get; }

        IObservable<TreeNode<ArticleCategory, long>> SelectedNode { set; }
    }
}

/*
 * Reads the current category, as a node or as its data, through observables, and sets it by node
 * or by long id; each setter returns an IDisposable.
 */
using System;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Services.Categories
{
    public interface ICategorySelector<T> : IDisposable where T : ITreeNodeData<long>
    {
        IObservable<TreeNode<T, long>> GetCurrentCategoryNode();

        IObservable<T> GetCurrentCategory();

        IDisposable SetCurrentCategoryNode(TreeNode<T, long> node);

        IDisposable SetCurrentCategory(long categoryId);
    }
}

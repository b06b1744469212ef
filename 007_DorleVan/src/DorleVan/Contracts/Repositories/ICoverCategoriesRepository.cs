/*
 * Declares a disposable contract for cover categories that keeps two separate current tree nodes,
 * one set through SetCurrentCategoryNode and one through SetCurrentUserCoversCategoryNode, each
 * read back as its own observable.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models.Categories;
using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.Repositories
{
    public interface ICoverCategoriesRepository : IDisposable
    {
        IDisposable SetCurrentCategoryNode(TreeNode<CoverCategory, long> node);

        IDisposable SetCurrentUserCoversCategoryNode(TreeNode<CoverCategory, long> node);

        IDisposable SetCurrentCategory(long categoryId);

        void OnCategoriesUpdated();

        void RemoveOldCategories(IEnumerable<CoverCategory> newCategories);

        IObservable<TreeNode<CoverCategory, long>> GetCurrentCategoryNode();

        IObservable<TreeNode<CoverCategory, long>> GetCurrentUserCoversCategoryNode();

        /// <summary>
        /// Takes any sequence of category ids and emits the matching categories together as one
        /// list.
        /// </summary>
        IObservable<IList<CoverCategory>> GetCategories(IEnumerable<long> categoryIds);
    }
}

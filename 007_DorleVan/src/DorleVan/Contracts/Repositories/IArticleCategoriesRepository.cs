/*
 * Declares the contract for tracking the current article category, set either by tree node or by
 * id, and read back as an observable of the node or of the bare category.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Categories;

using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.Repositories
{
    public interface IArticleCategoriesRepository
    {
        /// <summary>
        /// Setting the node returns an IDisposable handle to the caller.
        /// </summary>
        IDisposable SetCurrentCategoryNode(TreeNode<ArticleCategory, long> node);

        IDisposable SetCurrentCategory(long categoryId);

        void OnCategoriesUpdated();

        void RemoveOldCategories(IEnumerable<ArticleCategory> newCategories);

        IObservable<TreeNode<ArticleCategory, long>> GetCurrentCategoryNode();

        IObservable<ArticleCategory> GetCurrentCategory();
    }
}

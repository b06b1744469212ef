/*
 * Reactive contract for category data. Callers set a current category, either by tree node or by
 * id, and each setter returns an IDisposable. The current node or category is read back as an
 * observable, and categories can be fetched by id.
 */
using System;
using System.Collections.Generic;

using DorleVan.Models.Categories;

using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.Repositories
{
    public interface ICategoriesRepository : IDisposable
    {
        IDisposable SetCurrentCategoryNode(TreeNode<Category, long> node);
        IDisposable SetCurrentCategory(long categoryId);
        void OnCategoriesUpdated();
        void DeleteAllCategories();
        IObservable<TreeNode<Category, long>> GetCurrentCategoryNode();
        IObservable<Category> GetCurrentCategory();
        IObservable<IList<Category>> GetCategories(IEnumerable<long> categoryIds);
    }
}

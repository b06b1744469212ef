/*
 * Contract that tracks a current kiosk file category, settable by tree node or by id and
 * observable in both forms, and that removes a profile's old categories.
 */
using System;
using System.Collections.Generic;

using DorleVan.Models.Categories;
using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.Repositories
{
    public interface IKioskFileCategoriesRepository
    {
        IDisposable SetCurrentCategoryNode(TreeNode<KioskFileCategory, long> node);
        IDisposable SetCurrentCategory(long categoryId);
        void RemoveOldCategories(long profileId, IEnumerable<KioskFileCategory> newCategories);
        IObservable<TreeNode<KioskFileCategory, long>> GetCurrentCategoryNode();
        IObservable<KioskFileCategory> GetCurrentCategory();
    }
}

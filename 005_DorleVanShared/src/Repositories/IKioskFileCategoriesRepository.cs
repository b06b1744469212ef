using System;
using System.Collections.Generic;

using DorleVan.Shared.Models.Categories;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories
{
    /// <summary>
    /// The current-category API moved to KioskFileCategorySelector.
    /// </summary>
    public interface IKioskFileCategoriesRepository : ICategoriesRepository<KioskFileCategory>
    {
    }
}

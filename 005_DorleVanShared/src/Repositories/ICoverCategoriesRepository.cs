using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Shared.Models.Categories;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories
{
    /// <summary>
    /// User covers and general covers each have their own repository; the current category is kept
    /// by CoverCategorySelector.
    /// </summary>
    public interface ICoverCategoriesRepository : ICategoriesRepository<CoverCategory>, IDisposable
    {
    }
}

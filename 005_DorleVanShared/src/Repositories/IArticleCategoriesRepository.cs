using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Shared.Models.Categories;

using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories
{
    /// <summary>
    /// The current-category API moved to ArticleCategorySelector.
    /// </summary>
    public interface IArticleCategoriesRepository : ICategoriesRepository<ArticleCategory>
    {
    }
}

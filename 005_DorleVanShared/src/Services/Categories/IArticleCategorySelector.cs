/*
 * Binds the category selector contract to ArticleCategory and adds no members.
 */
using DorleVan.Shared.Models.Categories;

namespace DorleVan.Shared.Services.Categories
{
    public interface IArticleCategorySelector : ICategorySelector<ArticleCategory>
    {
    }
}

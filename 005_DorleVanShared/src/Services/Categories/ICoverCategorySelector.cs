/*
 * Binds the category selector contract to CoverCategory and adds no members.
 */
using DorleVan.Shared.Models.Categories;

namespace DorleVan.Shared.Services.Categories
{
    public interface ICoverCategorySelector : ICategorySelector<CoverCategory>
    {
    }
}

/*
 * Binds the category selector contract to KioskFileCategory and adds no members.
 */
using DorleVan.Shared.Models.Categories;

namespace DorleVan.Shared.Services.Categories
{
    public interface IKioskFileCategorySelector : ICategorySelector<KioskFileCategory>
    {
    }
}

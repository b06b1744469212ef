/*
 * Builds a product view model from a product and a height value.
 */
using DorleVan.Shared.Models.Products;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate IProductViewModel ProductViewModelFactory(Product product, double height);
}

/*
 * Delegate type that builds a product view model from a Product and a height.
 */
using DorleVan.Models.Products;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate IProductViewModel ProductViewModelFactory(
        Product product,
        double height);
}

/*
 * Exposes one product's image URL and description to a detail view, reading both from the wrapped
 * product on every access.
 */
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Products;

namespace DorleVan.Shared.ViewModels
{
    public sealed class ProductDetailViewModel : ViewModelBase, IProductDetailViewModel
    {
        private readonly Product _product;

        public ProductDetailViewModel(
            Product product,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            _product = product;

            // Runs after the product is stored.
            Initialize();
        }

        public string ImageUrl => _product.ImageUrl;

        public string Description => _product.Description;
    }
}

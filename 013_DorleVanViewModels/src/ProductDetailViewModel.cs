/*
 * Exposes one product's image URL and description to a detail view, passing the optional binding
 * scheduler to the base class and storing the product before Initialize runs.
 */
using System.Reactive.Concurrency;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Products;

#nullable enable

namespace DorleVan.ViewModels
{
    public sealed class ProductDetailViewModel : ViewModelBase, IProductDetailViewModel
    {
        private readonly Product _product;

        public ProductDetailViewModel(Product product, IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
            _product = product;

            Initialize();
        }

        /// <summary>
        /// The null-forgiving operator only silences the nullable warning, so a null value on the
        /// product still comes through.
        /// </summary>
        public string ImageUrl => _product.ImageUrl!;
        public string Description => _product.Description!;
    }
}

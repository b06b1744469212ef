/*
 * Code-behind for a XAML-compiled product detail page that builds its view model from the product
 * it is given.
 */
using System.Diagnostics.CodeAnalysis;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Products;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views;

[SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1649:File name should match first type name", Justification = "Generic class structure.")]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProductDetailView
{
    public ProductDetailView(Product product)
    {
        // Assigned before InitializeComponent, so the view model already exists when the
        // XAML-defined elements are created.
        this.ViewModel = new ProductDetailViewModel(product);
        this.InitializeComponent();
    }
}

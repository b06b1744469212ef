/*
 * Shows one product: the constructor wraps the given product in a new ProductDetailViewModel,
 * assigns it as ViewModel, then builds the XAML-defined layout.
 */
using DorleVan.Shared.ViewModels;
using ReactiveUI;
using System.Reactive.Linq;
using DorleVan.Shared.Views.Base;
using DorleVan.Shared.Models.Settings;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Products;
using static DorleVan.Shared.ViewModels.ProductsViewModel;
using Font = Microsoft.Maui.Font;

namespace DorleVan.Shared.Views;

public partial class ProductDetailView : ContentViewBase<IProductDetailViewModel>
{
    public ProductDetailView(Product product) :base()
    {
        // The view model is assigned before InitializeComponent, so it is already in place when
        // the XAML content is created.
        ViewModel = new ProductDetailViewModel(product);
        InitializeComponent();
    }

}

/*
 * Android activity that hosts the products view model through the shared forms container base.
 */
using Android.App;
using DorleVan.Contracts.ViewModels;

namespace DorleVan.UI.Droid.Views
{
    [Activity(Label = "ProductsActivity")]
    public class ProductsActivity : FormsContainerActivity<IProductsViewModel>
    {
    }
}

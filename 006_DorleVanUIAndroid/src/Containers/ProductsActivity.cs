#nullable disable

using System.Reactive.Disposables;
using Android.App;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android.Containers;

[Activity(Label = "ProductsActivity")]
public class ProductsActivity : MauiContainerActivity<IProductsViewModel>
{
    private IDisposable _colorsDisposable;
    
    public ProductsActivity()
    {
    }

    public ProductsActivity(nint handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    protected override ContentViewBase<IProductsViewModel> CreateMauiView()
        => new ProductsView(_ => Finish());

    /// <summary>
    /// Colors are applied once at start and again after every color change signal until Finish
    /// or OnDestroy disposes the subscription.
    /// </summary>
    protected override void SetStatusAndNavigationBarColor()
    {
        _colorsDisposable = ColorsDictionary.ColorChangedSignals
            .StartWith(Unit.Default)
            .Subscribe(_ => base.SetStatusAndNavigationBarColor());
    }

    /// <summary>
    /// The color subscription is disposed here and again when the activity is destroyed.
    /// </summary>
    public override void Finish()
    {
        base.Finish();
        _colorsDisposable?.Dispose();
    }

    protected override void OnDestroy()
    {
        _colorsDisposable?.Dispose();
        base.OnDestroy();
    }
}

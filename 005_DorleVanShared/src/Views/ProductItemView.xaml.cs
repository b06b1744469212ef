/*
 * Shows one product: when the binding context becomes a ProductViewModel, its ImageUrl is set as
 * the image source, and the progress indicator is hidden once the cached image reports that
 * loading has finished.
 */
using FFImageLoading.Maui;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using System.Reactive.Concurrency;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProductItemView : ContentView
{
    public ProductItemView()
    {
        InitializeComponent();
        SetupAccessibility();
    }

    private void SetupAccessibility()
    {
        this.SetIsAccessible(false);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // If the binding context is null or of another type, the image keeps whatever source it
        // had before.
        if (BindingContext is ProductViewModel viewModel)
        {
            Schedulers.MainScheduler.Schedule(() =>
            {
                Image.Source = viewModel.ImageUrl;
            });
        }
    }

    private void OnImageLoaded(object sender, CachedImageEvents.FinishEventArgs e)
    {
        // The indicator is hidden through the same main scheduler that sets the image source.
        Schedulers.MainScheduler.Schedule(() => { ProgressIndicator.IsVisible = false; });
    }
}

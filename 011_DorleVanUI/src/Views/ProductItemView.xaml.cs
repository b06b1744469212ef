/*
 * Builds the XAML-defined item layout, calls SetIsAccessible with false on the view, and hides the
 * progress indicator after a cached image finishes loading.
 */
using System.Reactive.Concurrency;
using FFImageLoading.Forms;
using DorleVan.UI.Extensions;
using DorleVan.UI.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ProductItemView : ContentView
  {
    public ProductItemView()
    {
      // This must run first, because it creates the named XAML elements such as ProgressIndicator.
      this.InitializeComponent();
      this.SetupAccessibility();
    }

    private void SetupAccessibility()
    {
      this.SetIsAccessible(false);
    }
    
    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
    }

    private void OnImageLoaded(object sender, CachedImageEvents.FinishEventArgs e)
    {
      // The hide is queued on Schedulers.MainScheduler rather than set inline.
      Scheduler.Schedule(Schedulers.MainScheduler, () => this.ProgressIndicator.IsVisible = false);
    }
  }
}

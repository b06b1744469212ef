/*
 * Builds the help view by setting up its view model and XAML layout, then, on iOS only, pads the
 * root grid with 16 on the sides and bottom and a top inset that depends on device idiom and
 * screen size.
 */
namespace DorleVan.Shared.Views;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HelpView : ContentViewBase<IHelpViewModel>
{
    public HelpView() : base()
    {
        this.InitializeViewModel();
        this.InitializeComponent();
        // Grid is assigned by InitializeComponent, so the padding step must follow it.
        this.InitPadding();
    }

    private void InitPadding()
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            this.Grid.Padding = new Thickness(16, GetiOSTopPadding(), 16, 16);
        }
    }

    private static double GetiOSTopPadding()
    {
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            return 32.0;
        }

        DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        // Pixel height over density gives device-independent units; for example, 2048 pixels at
        // density 2 in portrait gives 1024 × 0.1 = 102.4, while landscape uses 0.15.
        return mainDisplayInfo.Height / mainDisplayInfo.Density * (mainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 0.1 : 0.15);
    }
}

/*
 * Shows the account screen: it binds the view model, builds the XAML layout, and on iOS sets the
 * grid padding, with a top inset that depends on device type and screen size.
 */
using System.Diagnostics.CodeAnalysis;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Views.Base;
using DorleVan.Shared.Extensions;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AccountView : ContentViewBase<IAccountViewModel>
{
    public AccountView()
    {
        InitializeViewModel();
        InitializeComponent();
        // Runs after InitializeComponent, so the Grid it pads already exists.
        InitPadding();
    }
    
    private void InitPadding()
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            Grid.Padding = new Thickness(16, GetiOSTopPadding(), 16, 16);
        }
    }

    private static double GetiOSTopPadding()
    {
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            return 32;
        var display = DeviceDisplay.MainDisplayInfo;
        // Converts pixels to device units, then takes 10% in landscape or 15% otherwise; a
        // 2048-pixel height at density 2 gives 1024 units and 153.6 in portrait.
        return display.Height / display.Density * (display.Orientation == DisplayOrientation.Landscape ? 0.1 : 0.15);
    }
    
    protected override void CleanupView()
    {
        base.CleanupView();
        // Also disconnects the email entry's native handler.
        EmailEntry?.Handler?.DisconnectHandler();
    }
}

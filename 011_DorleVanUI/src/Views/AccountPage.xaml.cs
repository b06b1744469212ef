/*
 * Builds the account page on its view model and, on iOS only, gives its grid a top padding that
 * depends on the device type and screen size.
 */
using DorleVan.UI.Views.Base;
using DorleVan.Contracts.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPageBase<IAccountViewModel>
    {
        public AccountPage() : base()
        {
            InitializeViewModel();
            InitializeComponent();
            // Runs after InitializeComponent so that the XAML-built Grid exists.
            InitPadding();
        }

        private void InitPadding()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Grid.Padding = new Xamarin.Forms.Thickness(16, GetiOSTopPadding(), 16, 16);
            }
        }

        private static double GetiOSTopPadding()
        {
            // Phones get a fixed 32, while other idioms scale with screen height.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                return 32;

            var info = DeviceDisplay.MainDisplayInfo;
            // Takes the height in device units, times 0.1 in portrait or 0.15 otherwise; for
            // example, 2048 px at density 2 in portrait gives 102.4.
            return (info.Height / info.Density) * (info.Orientation == DisplayOrientation.Portrait ? 0.1 : 0.15);
        }
    }
}

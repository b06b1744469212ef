/*
 * Builds the help page, setting up its view model before the XAML loads and, on iOS only, padding
 * the page's Grid so content sits below the top edge.
 */
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpPage : ContentPageBase<IHelpViewModel>
	{
		public HelpPage() : base(null)
		{
			InitializeViewModel();
            InitializeComponent();
            
            // Runs after InitializeComponent because Grid only exists once the XAML has loaded.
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
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // Converts pixels to device-independent units, then takes 10% in portrait and 15%
            // otherwise; e.g. height 2048 at density 2 in portrait gives 102.4.
            return displayInfo.Height / displayInfo.Density * (displayInfo.Orientation == DisplayOrientation.Portrait ? 0.1 : 0.15);
        }
	}
}

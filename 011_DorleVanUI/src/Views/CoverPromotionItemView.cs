/*
 * Sets the margins of the label containers from the view's allocated height, scaling the fixed
 * cover size so the text stays clear of about half the cover's width.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoverPromotionItemView : ContentView
    {
        private const float CoverImageWidth = 160;
        private const float CoverImageHeight = 216;

        public CoverPromotionItemView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A zero height would give a margin of -24, so that case is skipped.
            if (height > 0)
            {
                SetLabelMargins(height);
            }
        }

        private void SetLabelMargins(double height)
        {
            // Example: a height of 432 gives factor 2 and a cover width of 320, so on a phone the
            // margin is 160 - 24 = 136.
            var factor = height / CoverImageHeight;
            var coverWidth = CoverImageWidth * factor;

            var coverWidthReduction = DeviceInfo.Idiom == DeviceIdiom.Phone ? 24 : 48;
            var coverWidthMargin = ((coverWidth / 2) - coverWidthReduction);

            TitleContainer.Margin = new Thickness(16, 0, coverWidthMargin, 0);
            PublishDateContainer.Margin = new Thickness(16, 0, coverWidthMargin, 0);
            InfoContainer.Margin = new Thickness(coverWidthMargin, 0, 16, 48);
        }
    }
}

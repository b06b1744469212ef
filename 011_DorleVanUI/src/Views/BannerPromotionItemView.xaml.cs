/*
 * Code-behind that only loads the banner promotion item's compiled XAML layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    using static Xamarin.Forms.Xaml.XamlCompilationOptions;

    [XamlCompilation(Compile)]
    public partial class BannerPromotionItemView 
    {
        public BannerPromotionItemView()
        {
            InitializeComponent ();
        }
    }
}

/*
 * Exposes three layout heights from this XAML resource dictionary through IDimensionsDictionary,
 * reading the values that InitializeComponent loads, and offers one shared instance that is
 * created lazily.
 */
using DorleVan.Contracts.Services.Dimensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Resources
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DimensionsDictionary : ResourceDictionary, IDimensionsDictionary
    {
        private static DimensionsDictionary _instance;
        public static DimensionsDictionary Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                return _instance ?? (_instance = new DimensionsDictionary());
            }
        }

        public DimensionsDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is an unboxing cast, so the XAML entry must hold a double, not an int or a string.
        /// </summary>
        public double HeightNavigationBar => (double)this["height_navigation_bar"];
        public double HeightMainTabs => (double)this["height_main_tabs"];
        public double HeightFlap => (double)this["height_flap"];
    }
}

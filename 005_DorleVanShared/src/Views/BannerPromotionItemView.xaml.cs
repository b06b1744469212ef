/*
 * MAUI code-behind for a content view whose layout lives in build-compiled XAML; it adds no
 * behavior beyond loading that markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.Views
{
    /// <summary>
    /// Banner promotion item view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BannerPromotionItemView : ContentView
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BannerPromotionItemView()
        {
            // Builds the elements declared in the paired XAML, so it must run before any of them
            // are used.
            InitializeComponent();
        }
    }
}

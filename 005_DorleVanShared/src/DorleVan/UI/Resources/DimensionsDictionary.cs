/*
 * Exposes layout sizes kept in this dictionary's XAML as typed properties, plus a popup padding
 * computed from device idiom and orientation. The constructor must load the XAML entries before
 * any height property reads its key.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using DorleVan.Shared.Services.Dimensions;

namespace DorleVan.UI.Resources
{
    [Preserve(AllMembers = true)]
    public partial class DimensionsDictionary : ResourceDictionary, IDimensionsDictionary
    {
        public static readonly DimensionsDictionary Instance = new DimensionsDictionary();
        
        public DimensionsDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each entry must be stored as a double; a missing key or another type throws when read.
        /// </summary>
        public double HeightNavigationBar => (double)this["height_navigation_bar"];
        public double HeightMainTabs => (double)this["height_main_tabs"];
        public double HeightFlap => (double)this["height_flap"];
        public static Thickness PaddingPopupView {
            get
            {
                bool   phone = DeviceInfo.Idiom == DeviceIdiom.Phone;
                double margin = phone ? 16 : 160;
                double vertical   = phone ? 16 : 40;

                // A tablet in landscape gets Thickness(160, 40), horizontal 160 and vertical 40;
                // portrait uses margin on all sides, ignoring vertical.
                return DeviceDisplay.MainDisplayInfo.Orientation switch {
                    DisplayOrientation.Portrait => new Thickness(margin),
                    _          => new Thickness(margin,      vertical)
                };
            }
        }
    }
}

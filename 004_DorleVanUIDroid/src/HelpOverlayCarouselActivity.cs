/*
 * Hosts the HelpOverlayCarouselPage over a transparent theme and reuses the container activity's
 * blank layout, bar coloring and suppressed open and close animations.
 */
using System;
using Android.App;
using Android.Runtime;
using DorleVan.UI.Views;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "HelpOverlayCarouselActivity", Theme = "@style/Base.Theme.Transparent")]

    public sealed partial class HelpOverlayCarouselActivity : TransparentFormsContainerActivity<HelpOverlayCarouselPage>
    {
        public HelpOverlayCarouselActivity()
        {
        }

        public HelpOverlayCarouselActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }
    }
}

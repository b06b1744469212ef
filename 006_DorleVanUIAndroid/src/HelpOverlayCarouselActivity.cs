/*
 * Shows the help overlay carousel in an activity with a transparent theme. The base class asks
 * GetContentPage for the page and passes in an action, which the page receives as closeAction.
 */
using System;
using Android.App;
using DorleVan.Shared.Views;

namespace DorleVan.UI.Android
{
    [Activity(Label = "HelpOverlayCarouselActivity", Theme="@style/Base.Theme.Transparent")]
    public sealed class HelpOverlayCarouselActivity : TransparentMauiContainerActivity<HelpOverlayCarouselPage>
    {
        public HelpOverlayCarouselActivity() {}

        public HelpOverlayCarouselActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {}

        protected override HelpOverlayCarouselPage GetContentPage(Action closeAction)
            => new HelpOverlayCarouselPage(closeAction);
    }
}

/*
 * Shows a product's details inside a popup page in an activity with a transparent theme. The
 * product arrives as a JSON string stored under IntentKeyProduct in the launching intent.
 */
using System;
using Android.App;
using DorleVan.Shared.Views;

namespace DorleVan.UI.Android
{
    [Activity(Label = "ProductDetailViewActivity", Theme = "@style/Base.Theme.Transparent")]
    public sealed class ProductDetailViewActivity : TransparentMauiContainerActivity<PopupPage>
    {
        public const string IntentKeyProduct = "intent_key_product";

        public ProductDetailViewActivity() {}

        public ProductDetailViewActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {}

        protected override PopupPage GetContentPage(Action closeAction)
        {
            // The caller must put the JSON under IntentKeyProduct; otherwise GetStringExtra
            // returns null and that null is passed to FromJson.
            var product = Shared.Models.Products.Product.FromJson(Intent.GetStringExtra(IntentKeyProduct));
            // The detail view and close action go into a PopupPageConfig, and the PopupPage is
            // built from that config.
            return new PopupPage(new PopupPageConfig(new ProductDetailView(product), closeAction));
        }
    }
}

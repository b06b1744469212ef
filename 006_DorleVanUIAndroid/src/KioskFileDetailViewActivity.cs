/*
 * Transparent activity that shows a kiosk file's details as a popup. It reads a JSON string from
 * the starting intent under IntentKeyKioskFile, builds a KioskFile from it, and wraps a
 * KioskFileDetailView in a PopupPage together with the close action supplied by the base class.
 */
using Android.App;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Views;

namespace DorleVan.UI.Android
{

    [Activity(Label = "KioskFileDetailViewActivity", Theme = "@style/Base.Theme.Transparent")]
    public sealed class KioskFileDetailViewActivity : TransparentMauiContainerActivity<PopupPage>
    {
        /// <summary>
        /// Callers must put the kiosk file JSON under this key when starting the activity.
        /// </summary>
        public const string IntentKeyKioskFile = "intent_key_kiosk_file";

        public KioskFileDetailViewActivity() { }
        public KioskFileDetailViewActivity(System.IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        protected override PopupPage GetContentPage(System.Action closeAction)
        {
            var kioskFile = Shared.Models.KioskFiles.KioskFile.FromJson(Intent.GetStringExtra(IntentKeyKioskFile));
            return new PopupPage(new PopupPageConfig(new KioskFileDetailView(kioskFile), closeAction));
        }
    }
}

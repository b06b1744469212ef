/*
 * Hosts a PopupPage in the transparent container activity, and callers pass data through the
 * intent extra named by IntentKeyKioskFile.
 */
using System;
using Android.App;
using Android.Runtime;
using DorleVan.UI.Views;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "KioskFileDetailViewActivity", Theme = "@style/Base.Theme.Transparent")]
    public sealed partial class KioskFileDetailViewActivity : TransparentFormsContainerActivity<PopupPage>
    {
        #region Properties

        public const string IntentKeyKioskFile = "intent_key_kiosk_file";

        #endregion

        public KioskFileDetailViewActivity()
        {
        }

        public KioskFileDetailViewActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }
    }
}

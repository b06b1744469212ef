/*
 * Hosts a PopupPage in the transparent container activity and declares intent extra keys for a
 * cover and its authorization.
 */
using System;
using Android.App;
using Android.Runtime;
using DorleVan.UI.Views;

namespace DorleVan.UI.Droid
{

    [Activity(Label = "CoverDetailViewActivity", Theme = "@style/Base.Theme.Transparent")]

    public sealed partial class CoverDetailViewActivity : TransparentFormsContainerActivity<PopupPage>
    {
        #region Properties

        public const string IntentKeyCover = "intent_key_cover";

        /// <summary>
        /// Intent extras are plain string keys, so senders and the reading code must both use these
        /// constants to match.
        /// </summary>
        public const string IntentKeyAuthorization = "intent_key_authorization";

        #endregion

        public CoverDetailViewActivity()
        {
        }

        public CoverDetailViewActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }
    }
}

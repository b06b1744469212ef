/*
 * Hosts a PopupPage in the transparent, animation-free container and also makes the status bar
 * transparent.
 */
using System;
using DorleVan.UI.Droid.ViewUtils;
using Android.OS;
using Android.App;
using Android.Runtime;
using DorleVan.UI.Views;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "ContentSummaryViewActivity", Theme = "@style/Base.Theme.Transparent")]

    public sealed partial class ContentSummaryViewActivity : TransparentFormsContainerActivity<PopupPage>
    {
        #region Properties

        /// <summary>
        /// Intent extras are matched by string key, so whoever puts or reads this extra must use
        /// this constant.
        /// </summary>
        public const string IntentKeySummary = "intent_key_summary";

        #endregion

        public ContentSummaryViewActivity()
        {
        }

        public ContentSummaryViewActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs after base.OnCreate, which colors the status and navigation bars, so the
            // transparent status bar set here replaces that color instead of being overwritten by
            // it.
            UiUtils.SetStatusBarTransparent(this);
        }

        #endregion
    }
}

/*
 * Base class for activities that host a Xamarin.Forms page over a transparent window without
 * transition animations. OnCreate sets the bar colors and the blank layout, then calls
 * ReplaceFragment. ClosePageAsync forwards to the held page, and Finish suppresses the exit
 * animation.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Views.Base;
using Xamarin.Forms;

namespace DorleVan.UI.Droid
{
    public abstract partial class TransparentFormsContainerActivity<TContentPage> : AppCompatActivity, IClosablePage
        where TContentPage : ContentPage, IClosablePage
    {
        private TContentPage _page;

        protected abstract TContentPage GetContentPage(Action closeAction);

        protected TransparentFormsContainerActivity()
        {
        }

        protected TransparentFormsContainerActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Passing zero for both the enter and exit animation resources makes the activity
            // appear without a transition.
            OverridePendingTransition(0, 0);

            UiUtils.SetStatusAndNavigationBarColor(this, ColorsDictionary.StatusBar);
            SetContentView(Resource.Layout.blank_layout);

            ReplaceFragment();
        }

        public Task ClosePageAsync(bool isAnimated = true)
        {
            // Delegates to the page stored in _page, so it depends on that field having been set.
            return _page.ClosePageAsync(isAnimated);
        }

        public override void Finish()
        {
            base.Finish();
            OverridePendingTransition(0, 0);
        }

        #endregion
    }
}

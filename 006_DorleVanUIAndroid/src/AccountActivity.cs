/*
 * Hosts the account screen as a modal activity. It uses a shell layout that holds a frame, sets
 * the action bar title, converts a shared AccountView into a native Android view and places it in
 * that frame. It also hides the soft keyboard when the user taps.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Views;
using DorleVan.Shared;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android
{
    [Activity(Label = "AccountActivity")]
    public sealed class AccountActivity : ModalActivityBase<AccountViewModel>
    {
        public AccountActivity() {}

        /// <summary>
        /// The base class receives the JNI handle and ownership; Android bindings use this form to
        /// wrap an existing Java instance.
        /// </summary>
        public AccountActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {}

        protected override int LayoutResId => Resource.Layout.ShellPageWithFrame;

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            SupportActionBar.Title = Translations.button_text_account;

            AddMauiView();
        }

        private void AddMauiView()
        {
            var uiMauiAccountView = (FindViewById<global::Android.Widget.FrameLayout>(Resource.Id.shell_page_with_frame_container));
            // If the layout has no frame container, the null-conditional skips the view and the
            // page stays empty.
            uiMauiAccountView?.AddView(new AccountView().ToPlatform(this));
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Hides the soft keyboard for this tap before normal dispatch, so the touch still
            // reaches its views.
            this.HideSoftInputOnTapped(e);
            return base.DispatchTouchEvent(e);
        }
    }
}

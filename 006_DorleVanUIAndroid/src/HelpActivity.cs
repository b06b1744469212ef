/*
 * Modal activity showing help content. After the base view loading, it sets the action bar title
 * and hosts a MAUI HelpView, converted to a native view, inside the layout's frame layout.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views;
using System;
using System.Reactive.Disposables;

namespace DorleVan.UI.Android
{
    [Activity(Label = "HelpActivity")]
    public sealed class HelpActivity : ModalActivityBase<HelpViewModel>
    {
        public HelpActivity() { }
        public HelpActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            SupportActionBar.Title = Translations.button_text_help;
            AddMauiView();
        }

        private void AddMauiView()
        {
            // The MAUI view is converted with this activity as its context before it is added.
            var container = FindViewById<FrameLayout>(Resource.Id.frameLayout);
            var helpView = new HelpView();

            // If the frame layout is not found, the null-conditional call skips adding the view
            // without an error.
            container?.AddView(helpView.ToPlatform(this));
        }

        /// <summary>
        /// Supplies the layout that the base class inflates.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.activity_help;
    }
}

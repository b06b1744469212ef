/*
 * Shows help as a modal screen. Once the base view load finishes, it sets the action bar title to
 * the localized help label and swaps a HelpPage, turned into a support fragment, into the
 * modal_frag container.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Views;
using DorleVan.ViewModels;
using System.Reactive.Disposables;
using static Android.Resource;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "HelpActivity")]

    public sealed class HelpActivity : ModalActivityBase<HelpViewModel>
    {
        public HelpActivity()
        {
        }

        public HelpActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        #region Lifecycle
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);
            SupportActionBar.Title = Localization.Translations.button_text_help;
            ReplaceFragment();
        }

        private void ReplaceFragment()
        {
            var helpFragment = new HelpPage()
                .CreateSupportFragment(this);
            var transaction = SupportFragmentManager.BeginTransaction();

            // Replace removes any fragment already in modal_frag, so a repeated load leaves only
            // one HelpPage, which can be looked up by the tag "HelpPage".
            transaction.Replace(Resource.Id.modal_frag, helpFragment, nameof(HelpPage));
            transaction.CommitAllowingStateLoss();
        }
        protected override int LayoutResId => Resource.Layout.modal_wrapper_content;

        #endregion
    }
}

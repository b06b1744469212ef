/*
 * Shows the account screen as a modal. After the base view load, it sets the action bar title to
 * the localized account label. It then places an AccountPage, converted to a support fragment,
 * into the modal wrapper layout.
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
    [Activity(Label = "AccountActivity")]

    public sealed class AccountActivity : ModalActivityBase<AccountViewModel>
    {
        public AccountActivity()
        {
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor when it wraps an existing Java-side instance,
        /// so the handle goes straight to the base.
        /// </summary>
        public AccountActivity(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        #region Lifecycle
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);
            SupportActionBar.Title = Localization.Translations.button_text_account;
            ReplaceFragment();
        }

        private void ReplaceFragment()
        {
            var accountFragment = new AccountPage()
                .CreateSupportFragment(this);
            var transaction = SupportFragmentManager.BeginTransaction();

            transaction.Replace(Resource.Id.modal_frag, accountFragment, nameof(AccountPage));
            // Commits even after the activity's state has been saved, which avoids an exception at
            // the cost of possibly losing this replacement on restore.
            transaction.CommitAllowingStateLoss();
        }
        protected override int LayoutResId => Resource.Layout.modal_wrapper_content;

        #endregion
    }
}

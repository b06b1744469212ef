/*
 * A fragment listing user covers, built on CoversFragment with its own empty-state text and with
 * pull-to-refresh turned off. InstantiateDefault stores the category id in the arguments.
 * CreateViewModel reads it back to build a category selector over the user cover categories
 * repository from Splat's Locator. That selector is handed to the UserCoversViewModel.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Genesis.Logging;
using Java.Lang;
using DorleVan.Shared;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Network;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels;
using Splat;

namespace DorleVan.UI.Android.Views
{
    public sealed class UserCoversFragment : CoversFragment
    {
        #region Instance fields

        /// <summary>
        /// Holds the selector built for the most recent view model and is replaced each time
        /// CreateViewModel runs.
        /// </summary>
        private ICoverCategorySelector _categorySelector;

        #endregion

        #region Static Methods

        /// <summary>
        /// The category id is kept in the arguments, so a fragment re-created by the system still
        /// has it when CreateViewModel builds the category selector.
        /// </summary>
        public static UserCoversFragment InstantiateDefault(Context context, long categoryId)
        {
            var fragment = (UserCoversFragment)CoversFragment.InstantiateDefault(context, Class.FromType(typeof(UserCoversFragment)).Name);
            // CategoryIdArgumentKey comes from CoversFragment, and CreateViewModel reads the value
            // back with GetLong.
            fragment.Arguments.PutLong(CategoryIdArgumentKey, categoryId);

            return fragment;
        }

        #endregion

        #region Constructors

        public UserCoversFragment()
        {
        }


        public UserCoversFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        #endregion

        #region Overriden Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base view is created first because the label and refresh layout set below come
            // from it.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            NoCoversAvailableLabel.Text = Translations.no_user_covers_available;
            // Pull-to-refresh is turned off for this list.
            RefreshLayout.Enabled = false;

            return view;
        }


        protected override ICoversViewModel CreateViewModel()
        {
            // The Perf disposable spans building both the selector and the view model. GetLong
            // returns 0 if the key is absent.
            using var _ = LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(UserCoversFragment).FullName}");
            // A new selector for each view model, as the view model disposes its selector with itself.
            _categorySelector = new CoverCategorySelector(
                rootCategoryId: Arguments.GetLong(CategoryIdArgumentKey),
                categoriesRepository: Locator.Current.GetService<UserCoverCategoriesRepository>());
            return new UserCoversViewModel(_categorySelector);
        }

        #endregion
    }
}

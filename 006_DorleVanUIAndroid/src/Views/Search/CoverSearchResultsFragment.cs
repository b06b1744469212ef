/*
 * A plain fragment with no view model that only inflates the cover search results layout and is
 * created through its static factory.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Java.Lang;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;

namespace DorleVan.UI.Android.Views.Search
{
    public sealed class CoverSearchResultsFragment : Fragment
    {
        #region Static Methods

        public static CoverSearchResultsFragment InstantiateDefault(Context context)
        {
            return (CoverSearchResultsFragment)Instantiate(context, Class.FromType(typeof(CoverSearchResultsFragment)).Name);
        }

        #endregion

        #region Overridden Methods

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container. The as cast yields null if the layout root is not a ViewGroup.
            return inflater.Inflate(Resource.Layout.cover_search_results_fragment, container, false) as global::Android.Views.ViewGroup;
        }

        #endregion
    }
}

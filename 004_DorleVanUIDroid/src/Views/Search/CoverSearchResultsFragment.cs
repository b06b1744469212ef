/*
 * Plain AndroidX fragment with no view model that only inflates the cover search results layout
 * into its container.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Java.Lang;

namespace DorleVan.UI.Droid.Views.Search
{
    public sealed class CoverSearchResultsFragment : Fragment
    {
        #region Functions

        public static CoverSearchResultsFragment InstantiateDefault(Context context)
        {
            return (CoverSearchResultsFragment)Fragment.Instantiate(context,
                                                                    Class.FromType(typeof(CoverSearchResultsFragment)).Name);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passes false for attachToRoot, so the view is returned unattached and the fragment
            // manager adds it to the container.
            return inflater.Inflate(Resource.Layout.FragmentCoverSearchResults, container, false) as ViewGroup;
        }

        #endregion
    }
}

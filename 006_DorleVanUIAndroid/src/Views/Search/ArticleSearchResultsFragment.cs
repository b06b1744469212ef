/*
 * Shows article search results in a fragment whose layout root is the results list. Once the view
 * model is attached, it receives that list's stream of clicked results.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;
using Genesis.Logging;
using Java.Lang;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.CollectionViews;
using DorleVan.UI.Android.Extensions;
using static DorleVan.Shared.Utils.Schedulers;

namespace DorleVan.UI.Android.Views.Search
{
    public sealed class ArticleSearchResultsFragment : FragmentBase<IArticleSearchResultsViewModel>
    {
        #region Instance Fields

        private SearchResultsView _resultsView;

        #endregion

        #region Static Methods

        public static ArticleSearchResultsFragment InstantiateDefault(Context context)
        {
            // Creates the fragment through the framework by its Java class name, the same path the
            // system uses when it restores a fragment.
            return (ArticleSearchResultsFragment)Instantiate(context, Class.FromType(typeof(ArticleSearchResultsFragment)).Name);
        }

        #endregion

        #region Protected Methods

        protected override IArticleSearchResultsViewModel CreateViewModel()
        {
            using var _ = LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(ArticleSearchResultsViewModel).FullName}");
            return new ArticleSearchResultsViewModel();
        }


        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);
            // The layout's root must be a SearchResultsView, or this cast throws.
            _resultsView = (SearchResultsView)Layout;
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Runs on MainScheduler and relies on _resultsView having been set in OnLoadView.
            MainScheduler.Schedule(() => ViewModel.ClickedSearchResults = _resultsView.ClickedSearchResults);
        }

        #endregion

        #region Protected Properties

        protected override int LayoutResId => Resource.Layout.article_search_results_fragment;

        #endregion
    }
}

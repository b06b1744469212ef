/*
 * Fragment that shows article search results. It builds its own view model and treats its inflated
 * root layout as the results view. Once the view model is attached, the fragment hands the view's
 * clicked-results stream to the view model on the main scheduler.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.Content;
using DorleVan.ViewModels;
using AndroidX.Fragment.App;
using Genesis.Logging;
using Java.Lang;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Search;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Utils;
using ReactiveUI;

namespace DorleVan.UI.Droid.Views.Search
{
    public sealed class ArticleSearchResultsFragment : FragmentBase<IArticleSearchResultsViewModel>
    {
        #region Fields

        private SearchResultsView _resultsView;

        #endregion

        #region Functions

        public static ArticleSearchResultsFragment InstantiateDefault(Context context)
        {
            // Creates the fragment through the framework factory using its Java class name, not by
            // calling the constructor directly.
            return (ArticleSearchResultsFragment)Fragment.Instantiate(context,
                                                                      Class.FromType(typeof(ArticleSearchResultsFragment)).Name);
        }

        protected override IArticleSearchResultsViewModel CreateViewModel()
        {
            using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(ArticleSearchResultsViewModel).FullName))
            {
                // All three constructor arguments are null. The Perf scope times only this
                // construction and is disposed as the method returns.
                return new ArticleSearchResultsViewModel(null, null, null);
            }
        }
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            // The cast assumes the root of the inflated layout is a SearchResultsView; any other
            // root throws InvalidCastException.
            _resultsView = (SearchResultsView)Layout;
        }
        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // The assignment is queued on the main scheduler and reads _resultsView, so OnLoadView
            // must already have set that field when it runs.
            Schedulers.MainScheduler.Schedule(
                () =>
                {
                    ViewModel.ClickedSearchResults = _resultsView.ClickedSearchResults;
                });
        }

        #endregion

        #region Properties

        protected override int LayoutResId { get { return Resource.Layout.FragmentArticleSearchResults; } }

        #endregion
    }
}

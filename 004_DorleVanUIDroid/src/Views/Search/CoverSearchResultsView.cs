/*
 * Vertical linear layout that shows cover search results by embedding a SearchResultsView and
 * driving it from a cover search view model. The constructors can read an optional isMainSearch
 * XML attribute. That flag then builds the view model and configures the embedded results view
 * when the view loads. Once the view model is attached, the results view's click stream goes to
 * the view model, and the view model's progress flag goes back to the results view on the main
 * scheduler.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.ViewModels;
using Genesis.Logging;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Utils;
using ReactiveUI;

namespace DorleVan.UI.Droid.Views.Search
{
    public sealed class CoverSearchResultsView : LinearLayoutBase<ICoverSearchResultsViewModel>
    {
        #region Fields

        private bool _isMainSearch;
        private SearchResultsView _resultsView;

        #endregion

        #region Constructors

        public CoverSearchResultsView(Context context, bool autoCreateViewModel = true)
            : base(context, autoCreateViewModel)
        {
            Initialize(context);
        }

        public CoverSearchResultsView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize(context);
            InitAttributeSet(context, attrs);
        }

        public CoverSearchResultsView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize(context);
            InitAttributeSet(context, attrs);
        }

        #endregion

        #region Functions

        private void Initialize(Context context)
        {
            // Inflates the layout as children of this view, which lets OnLoadView find the
            // embedded results view by id.
            Inflate(context, Resource.Layout.ViewCoverSearchResults, this);

            Orientation = Orientation.Vertical;
        }
        /// <summary>
        /// Reads isMainSearch from the SearchResultsView styleable and defaults to false when the
        /// attribute is absent. The finally block recycles the TypedArray even if reading throws.
        /// </summary>
        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
            var typedArray = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.SearchResultsView, 0, 0);
            try
            {
                _isMainSearch = typedArray.GetBoolean(Resource.Styleable.SearchResultsView_isMainSearch, false);
            }
            finally
            {
                typedArray.Recycle();
            }
        }
        protected override ICoverSearchResultsViewModel CreateViewModel()
        {
            using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(CoverSearchResultsViewModel).FullName))
            {
                // The isMainSearch flag is the only non-null argument; the other ten are null.
                return new CoverSearchResultsViewModel(_isMainSearch, null, null, null, null, null, null, null, null, null, null);
            }
        }
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            _resultsView = FindViewById<SearchResultsView>(Resource.Id.SearchResultsView);
            // Copies the flag so the embedded view runs in the same search mode as this container.
            _resultsView.IsMainSearch = _isMainSearch;
        }
        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            Schedulers.MainScheduler.Schedule(
                () =>
                {
                    ViewModel.ClickedSearchResults = _resultsView.ClickedSearchResults;
                });
            // Sets up the subscription on the binding scheduler and moves each
            // ShowProgressIndicator value to the main scheduler before it reaches the view.
            // WhenAnyValue also emits the current value first, so the indicator starts in sync.
            // Disposing the shared disposables ends the subscription.
            Schedulers.BindingScheduler.Schedule(
                () =>
                {
                    this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
                        .ObserveOn(Schedulers.MainScheduler)
                        .Subscribe(_resultsView.ShowProgressIndicator)
                        .DisposeWith(disposables);
                });
        }

        #endregion
    }
}

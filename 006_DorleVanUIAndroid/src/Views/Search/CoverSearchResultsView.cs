/*
 * A vertical LinearLayout that inflates the cover search results layout into itself and wraps a
 * SearchResultsView list. A boolean isMainSearch, read from XML attributes, goes both to the view
 * model it creates and to the inner list. After the view model is attached, the list's clicked
 * results flow to the view model. The view model's ShowProgressIndicator drives the list's
 * progress indicator.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using Android.Util;
using Android.Widget;
using Genesis.Logging;
using ReactiveUI;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.CollectionViews;
using DorleVan.UI.Android.Extensions;
using static DorleVan.Shared.Utils.Schedulers;

namespace DorleVan.UI.Android.Views.Search
{
    public sealed class CoverSearchResultsView : LinearLayoutBase<ICoverSearchResultsViewModel>
    {
        #region Constructors

        /// <summary>
        /// This code-only constructor reads no attributes, so _isMainSearch stays false.
        /// </summary>
        public CoverSearchResultsView(Context context, bool autoCreateViewModel = true) : base(context, autoCreateViewModel)
        {
            Initialize(context);
        }

        public CoverSearchResultsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
            InitAttributeSet(context, attrs);
        }


        public CoverSearchResultsView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
            InitAttributeSet(context, attrs);
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Comes from the isMainSearch XML attribute and defaults to false when the attribute is
        /// absent.
        /// </summary>
        private bool _isMainSearch;

        private SearchResultsView _resultsView;

        #endregion

        #region Instance Methods

        private void Initialize(Context context)
        {
            // Inflates into this view itself, so OnLoadView finds the search_list child directly
            // on it.
            Inflate(context, Resource.Layout.cover_search_results_view, this);
            Orientation = Orientation.Vertical;
        }


        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
            var attrsArray = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.SearchResultsView, 0, 0);

            try
            {
                _isMainSearch = attrsArray.GetBoolean(Resource.Styleable.SearchResultsView_isMainSearch, false);
            }
            finally
            {
                // Recycled in finally so the typed array is returned even if reading fails.
                attrsArray.Recycle();
            }
        }

        #endregion

        #region Protected Methods

        protected override ICoverSearchResultsViewModel CreateViewModel()
        {
            using var _ = LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(CoverSearchResultsViewModel).FullName}");
            return new CoverSearchResultsViewModel(_isMainSearch);
        }


        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);
            _resultsView = FindViewById<SearchResultsView>(Resource.Id.search_list);
            // Keeps the inner list in line with the view model that was created from the same
            // flag.
            _resultsView.IsMainSearch = _isMainSearch;
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            MainScheduler.Schedule(() => ViewModel.ClickedSearchResults = _resultsView.ClickedSearchResults);

            BindingScheduler.Schedule(() =>
            {
                // Each ShowProgressIndicator value goes straight to the list on MainScheduler.
                this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
                    .ObserveOn(MainScheduler)
                    .Subscribe(_resultsView.ShowProgressIndicator)
                    .DisposeWith(disposables);
            });
        }

        #endregion
    }
}

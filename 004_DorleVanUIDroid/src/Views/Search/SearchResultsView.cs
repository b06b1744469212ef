/*
 * Displays search results as a grid with blurred-image section headers, a results-count label and
 * a progress spinner, all built from an inflated layout. OnLoadView finds the views and builds the
 * adapter chain: the result adapter and the section adapter are combined by a WrapXAdapter, and a
 * divider decoration is drawn over the grid. OnViewModelAttached then subscribes to view model
 * properties on the binding scheduler and switches to the main scheduler before touching views.
 * Colors are reapplied on every color-change signal. Clicks on the grid are turned into
 * SearchResult values from the view model.
 */
namespace DorleVan.UI.Droid.Views.Search
{
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Android.Content;
    using Android.Content.Res;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Views.Accessibility;
    using Android.Widget;

    using Genesis.Logging;

    using DorleVan.Contracts.Services.Search;
    using DorleVan.Contracts.ViewModels;
    using DorleVan.Models;
    using DorleVan.Models.Search;
    using DorleVan.UI.Droid.Adapters;
    using DorleVan.UI.Droid.Source.Controls;
    using DorleVan.UI.Droid.ViewUtils;
    using DorleVan.UI.Resources;
    using DorleVan.UI.Utils;
    using DorleVan.ViewModels;

    using ReactiveUI;

    using AndroidX.RecyclerView.Widget;
    using AndroidX.SwipeRefreshLayout.Widget;

    using Com.Eyeem.Recyclerviewtools.Adapter;

    using static DorleVan.UI.Droid.ViewUtils.UiUtils;

    public class SearchResultsView : LinearLayoutBase<ISearchResultsViewModel>
    {
        private MainViewTab _searchType;
        private TextView _resultsCountLabel;
        private SwipeRefreshLayout _refreshLayout;
        private RecyclerView _recyclerView;
        private SearchResultsRecyclerAdapter _adapter;
        private WrapXAdapter _wrapAdapter;
        private BlurredImageSectionAdapter _sectionsAdapter;
        private GridLayoutManager _gridLayoutManager;
        private GridDividerItemDecoration _gridDividerDecoration;

        public bool IsMainSearch { private get; set; }
        public IObservable<SearchResult> ClickedSearchResults { get; private set; }

        /// <summary>
        /// Runtime wrapping constructor; it skips Initialize, so no layout is inflated here.
        /// </summary>
        public SearchResultsView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public SearchResultsView(Context context) : base(context, true)
        {
            Initialize(context);
        }

        public SearchResultsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
            InitAttributeSet(context, attrs);
        }

        public SearchResultsView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
            InitAttributeSet(context, attrs);
        }

        private void Initialize(Context context)
        {
            Inflate(context, Resource.Layout.d3_view_search_results, this);
            Orientation = Orientation.Vertical;
        }

        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
            // Reads isMainSearch and searchType from the XML attributes; these must be set before
            // CreateViewModel, which passes them to the view model.
            var typedArray = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.SearchResultsView, 0, 0);
            try
            {
                IsMainSearch = typedArray.GetBoolean(Resource.Styleable.SearchResultsView_isMainSearch, false);
                // A missing attribute gives 0, cast to MainViewTab.
                _searchType = (MainViewTab)typedArray.GetInt(Resource.Styleable.SearchResultsView_searchType, 0);
            }
            finally { typedArray.Recycle(); }
        }

        protected override ISearchResultsViewModel CreateViewModel()
        {
            // The Perf scope from the logger is disposed as soon as the constructor returns, so
            // only view model construction is measured.
            using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(SearchResultsViewModel).FullName}"))
            {
                return new SearchResultsViewModel(IsMainSearch, _searchType, null, null);
            }
        }

        /// <summary>
        /// Order matters: InitColors uses the label, refresh layout and decoration, and
        /// InitClickedSearchResults uses the WrapXAdapter, so those are created first.
        /// </summary>
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            InitResultsCountLabel();
            InitRefreshLayout();
            InitRecyclerView();
            InitColors(disposables);
            InitClickedSearchResults();
        }

        private void InitResultsCountLabel()
        {
            _resultsCountLabel = FindViewById<TextView>(Resource.Id.resultsCountLabel);
        }

        private void InitRefreshLayout()
        {
            _refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.searchResultsRefreshLayout);
            // Disabled so the user cannot pull to refresh; the layout serves only as a spinner
            // driven by ShowProgressIndicator.
            _refreshLayout.Enabled = false;
        }

        private void InitRecyclerView()
        {
            var spanCount = Resources.GetInteger(Resource.Integer.search_results_grid_columns);

            _recyclerView = FindViewById<RecyclerView>(Resource.Id.searchResultsRecyclerView);
            _gridLayoutManager = new GridLayoutManager(Context, spanCount);
            _adapter = new SearchResultsRecyclerAdapter();
            _sectionsAdapter = new BlurredImageSectionAdapter(_gridLayoutManager);
            // The WrapXAdapter is what the RecyclerView shows; it combines the result adapter with
            // the section header adapter.
            _wrapAdapter = new WrapXAdapter(_adapter, _sectionsAdapter, _recyclerView, typeof(BlurredImageSectionView));
            _gridDividerDecoration = new GridDividerItemDecoration(_gridLayoutManager, GetDividerDrawable());

            _recyclerView.SetAdapter(_wrapAdapter);
            _recyclerView.SetLayoutManager(_gridLayoutManager);
            _recyclerView.AddItemDecoration(_gridDividerDecoration);
        }

        private Android.Graphics.Drawables.Drawable GetDividerDrawable()
        {
            return UiUtils.GetTintedDrawable(Context, Resource.Drawable.ic_section_header_divider, ColorsDictionary.SearchResultPageDivider);
        }

        private void InitColors(CompositeDisposable disposables)
        {
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    _resultsCountLabel.SetTextColor(ColorsDictionary.SearchResultsHeaderText);
                    _refreshLayout.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
                    _refreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid());
                    // The decoration is removed and added again so the RecyclerView redraws with
                    // the new divider drawable.
                    _recyclerView.RemoveItemDecoration(_gridDividerDecoration);
                    _gridDividerDecoration.SetDividerDrawable(GetDividerDrawable());
                    _recyclerView.AddItemDecoration(_gridDividerDecoration);
                    // Rebinds every row so items pick up the new colors.
                    _wrapAdapter.NotifyDataSetChanged();
                })
                .DisposeWith(disposables);
        }

        private void InitClickedSearchResults()
        {
            // ViewModel.SearchResults is read when each click arrives, so the current list is
            // used, not the one present at load.
            ClickedSearchResults = _wrapAdapter.ClickedPosition.Select(x => ViewModel.SearchResults[x]);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Subscriptions are set up on the binding scheduler, and each one moves to the main
            // scheduler before touching views.
            Schedulers.BindingScheduler.Schedule(() =>
            {
                this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(ShowProgressIndicator)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SearchResultGroupIndexes)
                    .WhereNotNull()
                    .DistinctUntilChangedEnumerables()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(ApplySectionIndexes)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SearchResultGroups)
                    .WhereNotNull()
                    .DistinctUntilChangedGroupings()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(ApplySectionItems)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SearchResults)
                    .WhereNotNull()
                    .DistinctUntilChangedLists()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x =>
                    {
                        _adapter.Items = x;
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ResultsCountText)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => _resultsCountLabel.Text = x)
                    .Do(_ => _resultsCountLabel.SendAccessibilityEvent(EventTypes.ViewFocused))
                    .SubscribeSafe()
                    .DisposeWith(disposables);
            });
        }

        public void ShowProgressIndicator(bool isShowing)
        {
            // Refreshing is set through Post, queued on the view's message loop, while the alpha
            // change below takes effect at once.
            _refreshLayout.Post(() => _refreshLayout.Refreshing = isShowing);

            // The grid is dimmed to 30 percent opacity while loading.
            _recyclerView.Alpha = isShowing ? 0.3f : 1f;
        }

        private void ApplySectionIndexes(System.Collections.Generic.IEnumerable<int> indexes)
        {
            // Each index is shifted by the number of indexes before it, which matches positions in
            // a list where every earlier section header takes one slot; for example 0, 3, 7
            // becomes 0, 4, 9.
            var sectionIndexes = indexes
                .Select((x, i) => x + i)
                .ToArray();

            // The decoration and the section adapter get the same array, so dividers and headers
            // line up.
            _gridDividerDecoration.SectionIndexes = sectionIndexes;
            _sectionsAdapter.SectionIndexes = sectionIndexes;
        }

        private void ApplySectionItems(System.Collections.Generic.IEnumerable<System.Linq.IGrouping<long, SearchResult>> groups)
        {
            _sectionsAdapter.SectionItems = groups
                .Select(x => x.Select(BlurredImageItem.From).First())
                .ToArray();
        }

        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // The column count resource can differ per configuration, so it is read again and
            // every row is rebound.
            _gridLayoutManager.SpanCount = Resources.GetInteger(Resource.Integer.search_results_grid_columns);
            _adapter.NotifyDataSetChanged();
        }
    }
}

/*
 * Shows a view model's search results as a vertical layout with a results-count label, a refresh
 * container that is kept disabled, and a grid RecyclerView. The constructors inflate the layout
 * and, when XML attributes are given, read the isMainSearch flag, which CreateViewModel passes to
 * the new view model. OnLoadView finds the child views and builds the adapter chain: the results
 * adapter and a section adapter are combined by a wrap adapter, and the grid layout manager is
 * shared with the divider decoration. OnViewModelAttached subscribes to view model properties and
 * applies each change on the main scheduler to the label, the progress state, the results adapter,
 * or the section header and divider indexes.
 */
using System;
using DorleVan.UI.Droid;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Contracts.ViewModels;
using DorleVan.ViewModels;
using Android.Support.V7.Widget;
using DorleVan.UI.Droid.Adapters;
using Com.Eyeem.Recyclerviewtools.Adapter;
using Android.Support.V4.Widget;
using Android.Graphics.Drawables;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Models;
using DorleVan.Models.Search;
using DorleVan.UI.Utils;
using System.Linq;
using System.Collections.Generic;
using ReactiveUI;
using Android.Content.Res;
using DorleVan.UI.Droid.ViewUtils;
using Genesis.Logging;

namespace DorleVan.UI.Droid.Controls
{

  /// <summary>
  /// Used to display search results in activity and fragment via <see cref="ISearchResultsViewModel"/>
  /// </summary>
  public class SearchResultsView : LinearLayoutBase<ISearchResultsViewModel>
  {

    #region Fields

    /// <summary>
    /// Set from the isMainSearch XML attribute; stays false for the context-only and handle
    /// constructors, and is given to the view model in CreateViewModel.
    /// </summary>
    bool _isMainSearch;

    SearchResultsRecyclerAdapter _adapter;

    /// <summary>
    /// The adapter actually set on the RecyclerView, built from the results adapter and the section
    /// adapter; section headers take positions in it, which is why ApplySectionIndexes shifts the
    /// indexes.
    /// </summary>
    WrapXAdapter _wrapAdapter;

    BlurredImageSectionAdapter _sectionsAdapter;

    GridLayoutManager _gridLayoutManager;

    GridDividerItemDecoration _gridDividerDecoration;

    #endregion


    #region Constructors

    /// <summary>
    /// Used when wrapping an existing Java object; it inflates nothing and leaves _isMainSearch
    /// false.
    /// </summary>
    public SearchResultsView (IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
      : base(handle, ownership)
    {
    }

    public SearchResultsView (Context context) : base(context, true)
    {
      Initialize (context);
    }

    public SearchResultsView (Context context, IAttributeSet attrs) : base(context, attrs)
    {
      Initialize (context);
      InitAttributeSet (context, attrs);
    }

    void InitAttributeSet (Context context, IAttributeSet attrs)
    {
      // Reads the styled attributes; the finally recycles the TypedArray even if reading fails.
      var typedArray = context.Theme.ObtainStyledAttributes (attrs, Resource.Styleable.SearchResultsView, 0, 0);

      try {
        _isMainSearch = typedArray.GetBoolean (Resource.Styleable.SearchResultsView_isMainSearch, false);
      } finally {
        typedArray.Recycle ();
      }
    }

    public SearchResultsView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
      Initialize (context);
      InitAttributeSet (context, attrs);
    }

    void Initialize (Context context)
    {
      Inflate (context, Resource.Layout.search_results_view, this);
      Orientation = Orientation.Vertical;
    }

    #endregion


    #region Overrides

    protected override ISearchResultsViewModel CreateViewModel ()
    {
      // The perf logger scope covers only the view model construction and is disposed when the
      // method returns.
      using (LoggerService.Current.GetLogger(GetType()).Perf(string.Format("Create {0}", typeof(SearchResultsViewModel).FullName))) {
        return new SearchResultsViewModel (_isMainSearch);
      }
    }

    protected override void OnLoadView (CompositeDisposable disposables)
    {
      InitResultsCountLabel ();
      InitRefreshLayout ();
      InitRecyclerView ();
    }

    void InitResultsCountLabel ()
    {
      ResultsCountLabel = FindViewById<TextView> (Resource.Id.searchResultsCountLabel);
    }

    void InitRefreshLayout ()
    {
      RefreshLayout = FindViewById<SwipeRefreshLayout> (Resource.Id.searchResultsRefreshLayout);
      RefreshLayout.SetProgressBackgroundColorSchemeResource (Resource.Color.white);
      RefreshLayout.SetColorSchemeResources (Resource.Color.satinflash);

      RefreshLayout.Enabled = false; // temp workaround to disable wackoness as search results are not updated automatically in background
    }

    void InitRecyclerView ()
    {
      // The column count comes from an integer resource, so it can vary with screen configuration;
      // OnConfigurationChanged reads it again.
      var screenSpanCount = Resources.GetInteger (Resource.Integer.gridColumnCount);

      RecyclerView = FindViewById<RecyclerView> (Resource.Id.searchResultsRecyclerView);

      _gridLayoutManager = new GridLayoutManager (Context, screenSpanCount);

      _adapter = new SearchResultsRecyclerAdapter ();
      _sectionsAdapter = new BlurredImageSectionAdapter (_gridLayoutManager);
      _wrapAdapter = new WrapXAdapter (_adapter, _sectionsAdapter, RecyclerView);

      // The divider decoration shares the grid layout manager and later receives the same shifted
      // section indexes as the section adapter.
      _gridDividerDecoration = new GridDividerItemDecoration (_gridLayoutManager, GetDividerDrawable ());

      RecyclerView.SetAdapter (_wrapAdapter);
      RecyclerView.SetLayoutManager (_gridLayoutManager);
      RecyclerView.AddItemDecoration (_gridDividerDecoration);
    }

    Drawable GetDividerDrawable ()
    {
      return UiUtils.GetTintedDrawable(Context, Resource.Drawable.dashed_divider, Resource.Color.tangobaby);
    }

    protected override void OnViewModelAttached (CompositeDisposable disposables)
    {
      Scheduler.Schedule (Schedulers.MainScheduler, delegate {
        // restore clicked index directly after view model assignment
        ViewModel.ClickedResultIndexes = _wrapAdapter.ClickedPosition;
      });

      // Subscriptions are set up on the event-loop scheduler, and each one moves to the main
      // scheduler before touching views; all are disposed with the passed CompositeDisposable.
      Scheduler.Schedule (Schedulers.EventLoopScheduler, delegate {
       
        // While progress is shown, the refresh spinner is set through Post and the list fades to
        // 0.3 opacity; when progress ends, opacity returns to 1.
        this.WhenAnyValue (x => x.ViewModel.ShowProgressIndicator)
          .ObserveOn (Schedulers.MainScheduler)
          .Do (x => RefreshLayout.Post (() => RefreshLayout.Refreshing = x))
          .Do (x => RecyclerView.Alpha = x ? 0.3f : 1)
          .Subscribe()
          .DisposeWith (disposables);
       
        // Header positions and header contents arrive as separate streams: the indexes decide
        // where headers go, and the groups supply each header's image item.
        this.WhenAnyValue (x => x.ViewModel.SearchResultGroupIndexes)
          .WhereNotNull ()
          .DistinctUntilChangedEnumerables ()
          .ObserveOn (Schedulers.MainScheduler)
          .SubscribeSafe (ApplySectionIndexes)
          .DisposeWith (disposables);

        this.WhenAnyValue (x => x.ViewModel.SearchResultGroups)
          .WhereNotNull ()
          .DistinctUntilChangedGroupings ()
          .ObserveOn (Schedulers.MainScheduler)
          .SubscribeSafe (ApplySectionItems)
          .DisposeWith (disposables);
       
        // Results go directly into the inner adapter's Items; section rows come only from the two
        // streams above.
        this.WhenAnyValue (x => x.ViewModel.SearchResults)
          .WhereNotNull ()
          .DistinctUntilChangedLists()
          .ObserveOn (Schedulers.MainScheduler)
          .SubscribeSafe (x => _adapter.Items = x)
          .DisposeWith (disposables);
       
        this.WhenAnyValue (x => x.ViewModel.ResultsCountText)
          .WhereNotNull ()
          .ObserveOn (Schedulers.MainScheduler)
          .SubscribeSafe (x => ResultsCountLabel.Text = x)
          .DisposeWith (disposables);
      });
    }

    void ApplySectionIndexes (IEnumerable<int> indexes)
    {
      // Each index is shifted by the number of headers before it, because every header occupies a
      // position in the wrapped list; for example, group starts 0, 4, 9 become 0, 5, 11.
      var offsetIndexes = indexes.Select ((x, i) => x + i).ToArray ();

      _sectionsAdapter.SectionIndexes = offsetIndexes;
      _gridDividerDecoration.SectionIndexes = offsetIndexes;
    }

    void ApplySectionItems (IEnumerable<IGrouping<long,SearchResult>> groups)
    {
      // Only the first result of each group is converted, giving one header item per group in
      // group order.
      _sectionsAdapter.SectionItems = 
        groups.Select (x => x.Select (BlurredImageItem.From).First ()).ToArray ();
    }

    protected override void OnConfigurationChanged (Configuration newConfig)
    {
      base.OnConfigurationChanged (newConfig);

      // Re-reads the column count for the new configuration and then refreshes the results adapter
      // so the rows are laid out again.
      _gridLayoutManager.SpanCount = Resources.GetInteger (Resource.Integer.gridColumnCount);
      _adapter.NotifyDataSetChanged ();
    }

    #endregion


    #region Properties

    TextView ResultsCountLabel {
      get;
      set;
    }

    SwipeRefreshLayout RefreshLayout {
      get;
      set;
    }

    RecyclerView RecyclerView {
      get;
      set;
    }

    #endregion
  }
}

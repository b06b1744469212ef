/*
 * Shows bookmarks in a grid, grouped into sections, with a pull-to-refresh spinner and a label for
 * when there are none. OnLoadView inflates nothing itself: the layout is inflated by the context
 * constructors, and OnLoadView then finds the views and wires up colors. When the view model
 * attaches, the recycler adapters are built first, and then the group indexes and groups from the
 * view model are pushed into the section adapter and spacing decoration. The column count is read
 * from resources at load and again on each configuration change.
 */
using Android.Content.Res;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using Splat;

namespace DorleVan.UI.Android.Views;

public class BookmarksOverviewView : FrameLayoutBase<IBookmarksViewModel>
{
    /// <summary>
    /// Shows the bookmark items. The wrap adapter combines it with _sectionsAdapter, and that
    /// combined adapter is the one the RecyclerView uses.
    /// </summary>
    private BookmarksRecyclerAdapter? _adapter;
    private WrapXAdapter? _wrapAdapter;
    private BlurredImageSectionAdapter? _sectionsAdapter;
    private GridLayoutManager? _gridLayoutManager;
    private SectionedSpacingItemDecoration? _itemDecoration;

    public BookmarksOverviewView(nint handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    /// <summary>
    /// Only the three context constructors inflate the layout. The handle constructor skips
    /// Initialize.
    /// </summary>
    public BookmarksOverviewView(Context context) : base(context, autoCreateViewModel: true)
        => Initialize(context);

    public BookmarksOverviewView(Context context, IAttributeSet? attrs) : base(context, attrs)
        => Initialize(context);
    
    public BookmarksOverviewView(Context context, IAttributeSet? attrs, int defStyle) : base(context, attrs, defStyle)
        => Initialize(context);

    private void Initialize(Context context)
    {
        Inflate(context, Resource.Layout.view_bookmarks_overview, this);
    }

    protected override IBookmarksViewModel CreateViewModel()
    {
        using (typeof(BookmarksViewModel).Perf())
        {
            return new BookmarksViewModel(EditionId);
        }
    }

    protected override void OnLoadView(CompositeDisposable disposables)
    {
        InitViews(disposables);
        InitColors(disposables);
    }

    private void InitViews(CompositeDisposable disposables)
    {
        InitRefreshLayout();
        InitRecyclerView();
        InitNoBookmarksAvailableLabel(disposables);
    }

    private void InitRefreshLayout()
    {
        // Pull-to-refresh is turned off, so the spinner only shows when ShowProgressIndicator sets
        // Refreshing.
        RefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.bookmarksOverview_refreshLayout)!;
        RefreshLayout.Enabled = false;
    }

    private void InitRecyclerView()
    {
        // The column count is used both by the grid and by the spacing decoration, so the two
        // agree. OnConfigurationChanged keeps them in step.
        var columnCount = Resources!.GetInteger(Resource.Integer.bookmark_column_count);
        var itemPadding = (int)Resources.GetDimension(Resource.Dimension.item_padding_min);

        RecyclerView = FindViewById<RecyclerView>(Resource.Id.bookmarksOverview_recyclerView)!;
        _gridLayoutManager = new GridLayoutManager(Context!, columnCount);
        // Every item gets the minimum padding on its left, right and bottom. The last row gets
        // twice that bottom padding.
        _itemDecoration = new SectionedSpacingItemDecoration.Builder(columnCount)
            .LeftSpacing(itemPadding)
            .RightSpacing(itemPadding)
            .BottomSpacing(itemPadding)
            .LastBottomSpacing(itemPadding * 2)
            .Build();
        
        RecyclerView.SetLayoutManager(_gridLayoutManager);
        RecyclerView.AddItemDecoration(_itemDecoration);
    }

    private void InitNoBookmarksAvailableLabel(CompositeDisposable disposables)
    {
        NoBookmarksAvailableLabel = FindViewById<TextView>(Resource.Id.bookmarksOverview_noBookmarksLabel);
        NoBookmarksAvailableLabel.Text = Translations.no_bookmarks_set_kiosk;
        
        CenterNoBookmarksLabel(disposables);
    }

    private void CenterNoBookmarksLabel(CompositeDisposable disposables)
    {
        // Dirty check whether it's used as a KioskView
        if (EditionId == 0L)
        {
            // When EditionId is 0, the label follows the collapsing toolbar instead of using
            // gravity. Its screen position and height are read 500 ms later, not during inflation.
            NoBookmarksAvailableLabel!.PostDelayed(() => TryCenterNoBookmarksLabelForCollapsingToolbar(disposables), 500L);
        }
        else
        {
            ((LayoutParams)NoBookmarksAvailableLabel.LayoutParameters!).Gravity = GravityFlags.Center;
        }
    }

    private void TryCenterNoBookmarksLabelForCollapsingToolbar(CompositeDisposable disposables)
    {
        // The call runs from a posted callback, so any exception is caught and logged here instead
        // of escaping to the UI loop.
        try
        {
            CenterNoBookmarksLabelForCollapsingToolbar(disposables);
        }
        catch (Exception ex)
        {
            typeof(BookmarksOverviewView).Warn(ex, "Exception caught in " + nameof(CenterNoBookmarksLabelForCollapsingToolbar) + "(): ");
        }
    }

    private void CenterNoBookmarksLabelForCollapsingToolbar(CompositeDisposable disposables)
    {
        var displayHeight = this.Context!.Resources!.DisplayMetrics!.HeightPixels;
        // The container height is the part of the screen below this view's top edge.
        var containerHeight = displayHeight - this.GetLocationOnScreen().Y;
        
        // The label's center is placed halfway down the visible part of the container. For
        // example, with a 2000 px display and the view's top at 400, containerHeight is 1600. At
        // scroll 0 the label is translated to 800 minus half its height. At a scroll Y of 200 it
        // moves to 700 minus half its height.
        Locator.Current.GetService<IMessageBus>()!.Listen<CollapsingToolbarScrollSignal>()
            .Select(x => x.Y)
            .StartWith(0f)
            .Subscribe(y => { NoBookmarksAvailableLabel!.TranslationY = (containerHeight - y) / 2f - NoBookmarksAvailableLabel.Height / 2f; })
            .DisposeWith(disposables);
    }

    private void InitColors(CompositeDisposable disposables)
    {
        // StartWith applies the colors once right away and again after every color change signal.
        // Notifying the wrap adapter rebinds the visible rows so they pick up the new colors too.
        ColorsDictionary.ColorChangedSignals
            .StartWith(Unit.Default)
            .ObserveOn(Schedulers.MainScheduler)
            .SubscribeSafe(_ =>
            {
                RefreshLayout!.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
                RefreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid());
                NoBookmarksAvailableLabel!.SetTextColor(ColorsDictionary.KioskText);
                _wrapAdapter?.NotifyDataSetChanged();
            })
            .DisposeWith(disposables);
    }

    protected override void OnViewModelAttached(CompositeDisposable disposables)
    {
        // The adapter is built before the two subscriptions, because ApplySectionIndexes and
        // ApplySectionItems use it. If building it fails, those calls throw, and their Try
        // wrappers log the error.
        Schedulers.MainScheduler.Schedule(() =>
        {
            TryInitRecyclerAdapter(disposables);
            
            // DistinctUntilChangedEnumerables skips index lists that are equal to the previous
            // one, so the decoration and sections are not reassigned for nothing.
            this.WhenAnyValue(x => x.ViewModel!.BookmarkGroupIndexes)
                .WhereNotNull()
                .DistinctUntilChangedEnumerables()
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(TryApplySectionIndexes)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel!.BookmarkGroups)
                .WhereNotNull()
                .DistinctUntilChangedGroupings()
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(TryApplySectionItems)
                .DisposeWith(disposables);
        });

        // These bindings are set up on the binding scheduler, but every result is switched back to
        // the main scheduler before it touches a view.
        Schedulers.BindingScheduler.Schedule(() =>
        {
            this.WhenAnyValue(x => x.ViewModel!.ShowProgressIndicator)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x =>
                {
                    // Refreshing is set inside a Post, so it runs on the layout's own message
                    // queue.
                    RefreshLayout!.Post(() =>
                    {
                        RefreshLayout.Refreshing = x;
                    });
                })
                .DisposeWith(disposables);
            
            this.WhenAnyValue(x => x.ViewModel!.ShowNoBookmarksAvailableText)
                .ToVisibility(ViewStates.Gone)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => NoBookmarksAvailableLabel!.Visibility = x)
                .DisposeWith(disposables);
        });
    }
    
    private void TryInitRecyclerAdapter(CompositeDisposable disposables)
    {
        try
        {
            InitRecyclerAdapter(disposables);
        }
        catch (Exception e)
        {
            typeof(BookmarksOverviewView).Warn(e, "Exception caught when initializing recycler adapter: ");
        }
    }
    
    private void InitRecyclerAdapter(CompositeDisposable disposables)
    {
        // The adapter watches the view model's bookmark collection through Connect. It is disposed
        // together with the view's other subscriptions.
        _adapter = new BookmarksRecyclerAdapter(ViewModel!.BookmarkViewModels.Connect()).DisposeWith(disposables);
        _sectionsAdapter = new BlurredImageSectionAdapter(_gridLayoutManager!);
        _wrapAdapter = new WrapXAdapter(_adapter, _sectionsAdapter, RecyclerView!, typeof(Controls.BlurredImageSectionView));
        
        RecyclerView!.SetAdapter(_wrapAdapter);

        // Clicks are reported as positions in the wrap adapter, which contains both section rows
        // and item rows.
        ViewModel.SetClickedBookmarkIndexes(_wrapAdapter.ClickedPosition)
            .DisposeWith(disposables);

        ViewModel.SetLongClickedBookmarks(GetLongClickedBookmarks())
            .DisposeWith(disposables);
    }

    private IObservable<IBookmarkViewModel> GetLongClickedBookmarks()
    {
        // The adapter's ItemLongClicked event becomes an observable of the bookmark view models
        // that were long-pressed.
        return Observable.FromEventPattern<ItemLongClickedEventArgs<IBookmarkViewModel>>(_adapter!, nameof(_adapter.ItemLongClicked))
                         .Select(x => x.EventArgs.ClickedItem);
    }

    private void TryApplySectionIndexes(IEnumerable<int> indexes)
    {
        try
        {
            ApplySectionIndexes(indexes);
        }
        catch (Exception e)
        {
            typeof(BookmarksOverviewView).Warn(e, "Exception caught when applying section indexes: ");
        }
    }

    private void ApplySectionIndexes(IEnumerable<int> indexes)
    {
        // Each index is raised by its own position in the list, which is the number of section
        // rows placed before it. For example, group starts [0, 3, 5] become [0, 4, 7].
        var translatedIndexes = indexes.Select((x, i) => x + i).ToArray();
        // The decoration and the section adapter receive the same array, so spacing and section
        // rows line up.
        _itemDecoration!.SectionIndexes = translatedIndexes;
        _sectionsAdapter!.SectionIndexes = translatedIndexes;
    }

    private void TryApplySectionItems(IEnumerable<IGrouping<long, Shared.Models.Editions.Bookmark>> groups)
    {
        try
        {
            ApplySectionItems(groups);
        }
        catch (Exception e)
        {
            typeof(BookmarksOverviewView).Warn(e, "Exception caught when applying section items: ");
        }
    }

    private void ApplySectionItems(IEnumerable<IGrouping<long, Shared.Models.Editions.Bookmark>> groups)
    {
        // Each group's first bookmark, turned into a BlurredImageItem, is the image shown for that
        // section.
        _sectionsAdapter!.SectionItems = groups.Select(x => x.Select(Shared.Models.BlurredImageItem.From).First()).ToArray();
        _adapter!.NotifyDataSetChanged();
    }

    protected override void OnConfigurationChanged(Configuration newConfig)
    {
        base.OnConfigurationChanged(newConfig);
        
        // The column resource is read again, because it can differ after a configuration change
        // such as a rotation.
        var columnCount = Resources!.GetInteger(Resource.Integer.bookmark_column_count);
        _gridLayoutManager!.SpanCount = columnCount;
        _itemDecoration!.SpanCount = columnCount;

        _adapter?.NotifyDataSetChanged();
    }
    
    public long EditionId { private get; set; }
    
    public IObservable<bool> IsActivated { private get; set; } = null!;
    
    private SwipeRefreshLayout? RefreshLayout { get; set; }
    
    private RecyclerView? RecyclerView { get; set; }

    private TextView? NoBookmarksAvailableLabel { get; set; }
}

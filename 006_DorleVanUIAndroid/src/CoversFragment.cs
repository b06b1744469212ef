/*
 * Shows a grid of covers for one category, with pull-to-refresh, paging on scroll, an empty-state
 * label and an optional filter flap. The category id is stored both in a field and in the fragment
 * arguments, and CreateViewModel builds a CoversViewModel from it. OnLoadView finds and styles the
 * views and keeps the view-lifetime disposables. OnViewModelAttached then connects the adapter and
 * the scroll and refresh events to view-model commands, and binds view-model properties back to
 * the views. These bindings use the fields set while loading the view. The filter flap is built
 * and torn down as ShowsFilterFlapView changes, and its subscriptions are tied to the flap's own
 * Disposables.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using DorleVan.Shared.ViewModels;
using Java.Lang;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Microsoft.Maui.Platform;
using ReactiveUI;
using Splat;
using Genesis.Logging;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using DorleVan.Shared;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Selection;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Views;
using DorleVan.UI.Resources;
using TreeMenuView.Shared.Models;
using static Microsoft.Maui.Controls.Compatibility.Platform.Android.ColorExtensions;
using View = Android.Views.View;

namespace DorleVan.UI.Android
{

    public class CoversFragment : FragmentBase<ICoversViewModel>
	{

		/// <summary>
		/// Writes the id both to the field and to the Arguments bundle. Android recreates fragments
		/// with their arguments through the parameterless constructor, so the bundle copy is the
		/// one that survives recreation.
		/// </summary>
		public static CoversFragment InstantiateDefault(Context context, long categoryId)
		{

			// Passes the Java class name so the protected overload can create the instance by
			// name.
			var fragment = InstantiateDefault(context, Class.FromType(typeof(CoversFragment)).Name);
			fragment._categoryId = categoryId;
			fragment.Arguments.PutLong(CategoryIdArgumentKey, categoryId);

			return fragment;
		}

		/// <summary>
		/// Creating the fragment by class name lets subclasses reuse this factory.
		/// DownloadedCoversFragment passes its own name and casts the result back. The empty bundle
		/// attached here is what makes the PutLong call in the public factory possible.
		/// </summary>
		protected static CoversFragment InstantiateDefault(Context context, string fragmentName)
		{

			var fragment = (CoversFragment) AndroidX.Fragment.App.Fragment.Instantiate(context, fragmentName);

			var args = new Bundle();
			// An empty argument bundle is attached up front; the category id is added to these
			// arguments by the caller.
			fragment.Arguments = args;

			return fragment;
		}

		/// <summary>
		/// Fragment.Instantiate and the framework's recreation path need this parameterless
		/// constructor.
		/// </summary>
		public CoversFragment()
		{
		}

		/// <summary>
		/// Used by the .NET Android runtime when it wraps an existing Java instance.
		/// </summary>
		public CoversFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}
	
		protected override ICoversViewModel CreateViewModel()
		{

			// The Perf scope is disposed at the end of the using block, so it measures only the
			// view-model construction.
			using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(CoversViewModel).FullName}")) {

				// Prefers the id in Arguments and falls back to the field when the key or the
				// bundle is missing. Example: InstantiateDefault(ctx, 42) sets both to 42. After
				// recreation the field is back to 0, and Arguments still supplies 42.
				var coverCategorySelector = new CoverCategorySelector(Arguments?.GetLong(CategoryIdArgumentKey, _categoryId) ?? _categoryId);

				return new CoversViewModel(coverCategorySelector);
			}
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			// Must be assigned before InitViews and InitColors, because both tie their
			// subscriptions to this set.
			_viewDisposables = disposables;
			InitViews();
			InitColors();
		}

		private void InitViews()
		{
			InitRefreshLayout();
			InitRecyclerView();
			InitNoCoversAvailableLabel();
		}

		private void InitRefreshLayout()
		{

			RefreshLayout = Layout.FindViewById<SwipeRefreshLayout>(Resource.Id.refreshLayout);
			// The spinner scales in and comes to rest at the configured pixel offset from the top.
			RefreshLayout.SetProgressViewEndTarget(true, Resources.GetDimensionPixelSize(Resource.Dimension.swipe_refresh_layout_end_offset));
		}

		private void InitRecyclerView()
		{

            // The column count and spacings come from resources, so they can differ by
            // configuration. The (int) casts truncate fractional pixel dimensions.
            int spanCount = Resources.GetInteger(Resource.Integer.grid_list_items);
            int edgeSpacingDimension = (int) Resources.GetDimension(Resource.Dimension.grid_list_items_spacing);
            int itemSpacingDimension = (int) Resources.GetDimension(Resource.Dimension.grid_list_items_item_spacing);

            var layoutManager = new GridLayoutManager(Activity, spanCount);
			_recyclerView = Layout.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			// The listener's ScrolledToBottom event drives FetchNextCoversPageCommand in
			// OnViewModelAttached.
			_scrollListener = new RecyclerViewOnScrollListener(layoutManager);

			_recyclerView.SetLayoutManager(layoutManager);
			_recyclerView.AddOnScrollListener(_scrollListener);
            // The edge spacing goes on all four outer sides and the item padding between cells.
            _recyclerView.AddItemDecoration(new SpacingItemDecoration.Builder(spanCount)
                                                .FirstTopSpacing(edgeSpacingDimension)
                                                .BottomSpacing(edgeSpacingDimension)
                                                .LeftSpacing(edgeSpacingDimension)
                                                .RightSpacing(edgeSpacingDimension)
                                                .ItemPadding(itemSpacingDimension)
                                                .IncludeEdge(true)
                                                .Build());
		}

		private void InitNoCoversAvailableLabel()
		{

			// The screen height is read once, when the view is set up.
			int screenHeight = Resources.DisplayMetrics.HeightPixels;
			// A local copy keeps the delayed callback bound to this view's disposable set, even if
			// the field is reassigned later.
			var viewDisposables = _viewDisposables;

			NoCoversAvailableLabel = Layout.FindViewById<TextView>(Resource.Id.noCoversAvailableTextView);
			NoCoversAvailableLabel.Text = DorleVan.Shared.Translations.no_covers_available;

			// delay to give the label (self-size) time to layout
			NoCoversAvailableLabel.PostDelayed(() => {

				// The space from the layout's top on screen down to the screen bottom. It is
				// measured inside the callback because the on-screen location is only valid after
				// layout.
				int containerHeight = screenHeight - Layout.GetLocationOnScreen().Y;

				// StartWith(0) places the label once right away, before any toolbar scroll signal
				// arrives.
				Locator.Current
					.GetService<IMessageBus>()
					.Listen<CollapsingToolbarScrollSignal>()
					.Select(x => x.Y)
					.StartWith(0)
					.Subscribe(y => {
						// Centers the label in the visible part of the container. Example:
						// containerHeight 1600, y 200 and label Height 100 give 1400 / 2 - 50 =
						// 650.
						NoCoversAvailableLabel.TranslationY = (containerHeight - y) / 2.0f - NoCoversAvailableLabel.Height / 2.0f;
					}).DisposeWith(viewDisposables);

			}, 500);
		}

		private void InitColors()
		{

			// StartWith applies the current colors immediately, then again on each change.
			// ObserveOn moves the work to the main thread because it touches views.
			ColorsDictionary.ColorChangedSignals
				.StartWith(Unit.Default)
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(_ => {
					RefreshLayout.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid().ToArgb());
					RefreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid().ToArgb());
					NoCoversAvailableLabel.SetTextColor(ColorsDictionary.KioskText);
					// The flap exists only between AddFilterFlapView and RemoveFilterFlapView, so
					// null is the normal state at other times.
					if (FilterFlapView != null) {
						FilterFlapView.SetBackgroundColor(ColorsDictionary.FlapBackground.ToAndroid());
						FilterFlapView.SetTitleColor(ColorsDictionary.FlapText.ToAndroid());
						FilterView.ReloadData();
					}
				}).DisposeWith(_viewDisposables);
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{

			// Work that touches views runs on the main scheduler. SelectMany runs the paging
			// command for each scroll-to-bottom event and the TORDENIA fetch for each
			// pull-to-refresh.
			Schedulers.MainScheduler.Schedule(() => {
				TryInitRecyclerAdapter(disposables);
				Observable
                    .FromEventPattern(_scrollListener, "ScrolledToBottom")
					.SelectMany(_ => ViewModel.FetchNextCoversPageCommand.Execute())
					.SubscribeSafe()
					.DisposeWith(disposables);
				Observable
					.FromEventPattern(RefreshLayout, "Refresh")
					.SelectMany(_ => ViewModel.FetchTORDENIADataCommand.Execute())
					.SubscribeSafe()
					.DisposeWith(disposables);
			});

			// The property bindings are set up on the binding scheduler, and each one moves to the
			// main scheduler before touching a view.
			Schedulers.BindingScheduler.Schedule(() => {
				this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => RefreshLayout.Refreshing = x)
					.DisposeWith(disposables);
				this.WhenAnyValue(x => x.ViewModel.ShowsNoCoversAvailableText)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => NoCoversAvailableLabel.Visibility = x)
					.DisposeWith(disposables);
				this.WhenAnyValue(x => x.ViewModel.ShowsFilterFlapView)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(TryHandleFilterFlapViewVisibility)
					.DisposeWith(disposables);
				// The title is updated only when the node data is present, the flap should show
				// and the flap has actually been built.
				this.WhenAnyValue(x => x.ViewModel.CurrentCategoryNode.Data, x => x.ViewModel.ShowsFilterFlapView)
					.ObserveOn(Schedulers.MainScheduler)
					.Where(x => x.Item1 != null && x.Item2 && FilterFlapView != null)
					.SubscribeSafe(x => FilterFlapView.Title = x.Item1.Name?.ToUpper())
					.DisposeWith(disposables);
				// Only while a screen reader is running: the flap is hidden during any selection
				// mode and shown again when the mode is None.
				this.WhenAnyValue(x => x.ViewModel.SelectionModeService.CurrentMode)
					.ObserveOn(Schedulers.MainScheduler)
					.DoWhere(_ => this.IsVoiceOverRunning() && FilterFlapView != null, x => FilterFlapView.Visibility = x == SelectionMode.None ? ViewStates.Visible : ViewStates.Gone)
					.SubscribeSafe()
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// A failure is logged as a warning and not rethrown. The fragment then has no adapter, and
		/// the click and long-click streams are never handed to the view model.
		/// </summary>
		private void TryInitRecyclerAdapter(CompositeDisposable disposables)
		{

			try {
				InitRecyclerAdapter(disposables);
			}
			catch (System.Exception exception) {
				LoggerService.Current.GetLogger(nameof(CoversFragment)).Warn(exception, "Exception caught when initializing recycler adapter: ");
			}
		}

		private void InitRecyclerAdapter(CompositeDisposable disposables)
		{

			// The adapter is disposed together with the view-model bindings.
			_adapter = new CoversRecyclerAdapter(ViewModel.CoverViewModels.Connect()).DisposeWith(disposables);
			// Clicked positions are taken from the wrapping adapter's ClickedPosition stream.
			_wrapAdapter = new WrapXAdapter(_adapter, _recyclerView);

			_recyclerView.SetAdapter(_wrapAdapter);

			ViewModel.SetClickedCoverIndexes(_wrapAdapter.ClickedPosition).DisposeWith(disposables);
			ViewModel.SetLongClickedCovers(GetLongClickedCovers()).DisposeWith(disposables);
		}

		/// <summary>
		/// Turns each ItemLongClicked event into the cover view model that was pressed.
		/// </summary>
		private IObservable<ICoverViewModel> GetLongClickedCovers()
		{
			return Observable
				.FromEventPattern<ItemLongClickedEventArgs<ICoverViewModel>>(_adapter, "ItemLongClicked")
				.Select(x => x.EventArgs.ClickedItem);
		}

		/// <summary>
		/// Exceptions from adding or removing the flap are logged here, so they never reach the
		/// subscription that calls this.
		/// </summary>
		private void TryHandleFilterFlapViewVisibility(bool isVisible)
		{
			try {
				HandleFilterFlapViewVisibility(isVisible);
			}
			catch (System.Exception exception) {
				LoggerService.Current.GetLogger(nameof(CoversFragment)).Warn(exception, "Exception caught when handling filter flap view: ");
			}
		}

		private void HandleFilterFlapViewVisibility(bool isVisible)
		{
			if (isVisible)
				AddFilterFlapView();
			else
				RemoveFilterFlapView();
		}

		private void AddFilterFlapView()
		{

			// A fresh filter view and flap are created on each show. The initial title comes from
			// Data.Title, and the subscription below replaces it with Data.Name.
			FilterView = new CoversFilterView(Activity, true);
			FilterFlapView = new FlapView(Activity) {
				ContentView = FilterView, Title = ViewModel?.CurrentCategoryNode?.Data?.Title?.ToUpper()
			};

			FilterFlapView.SetBackgroundColor(ColorsDictionary.FlapBackground.ToAndroid());
			FilterFlapView.SetTitleColor(ColorsDictionary.FlapText.ToAndroid());
			FilterFlapView.SetAccessibilityHint(DorleVan.Shared.Translations.acc_hint_category_filter);
			// Touching the background or reaching the last tree node closes the flap. These
			// handlers are detached in RemoveFilterFlapView and in Dispose.
			FilterView.BackgroundTouched += CloseFilterView;
			FilterView.LastNodeReached += CloseFilterView;

			Layout.AddView(FilterFlapView);

            // Pushes the current category node into the filter view model once both are non-null.
            // CombineLatest re-emits when either one changes, so a filter view model that is
            // assigned later still receives the current node.
            this
                .WhenAnyValue(x => x.ViewModel.CurrentCategoryNode)
                .WhereNotNull()
                .CombineLatest(FilterView.WhenAnyValue(x => x.ViewModel).WhereNotNull(), (b, __) => b)
                .DoWhere(_ => FilterView.ViewModel != null, x => FilterView.ViewModel.CurrentNode = x)
                .SubscribeSafe()
                .DisposeWith(FilterFlapView.Disposables);

			this
				.WhenAnyValue(x => x.ViewModel.CurrentCategoryNode.Data, x => x.ViewModel.ShowsFilterFlapView)
				.ObserveOn(Schedulers.MainScheduler)
				.Where(x => x.Item1 != null && x.Item2 && FilterFlapView != null)
				.SubscribeSafe(x => FilterFlapView.Title = x.Item1.Name?.ToUpper())
				.DisposeWith(FilterFlapView.Disposables);

			// WhenAnyObservable follows FilterView.ViewModel, so the stream switches if the filter
			// view model is replaced.
			ViewModel.SelectedCategoryNodeSignals = FilterView.WhenAnyObservable(x => x.ViewModel.SelectedNode);
		}

		private void CloseFilterView(object sender, System.EventArgs e)
		{

			FilterFlapView.Close();
		}

		/// <summary>
		/// Order of teardown: unhook the handlers, detach from the parents, dispose, then clear the
		/// references. Clearing them makes the null checks in InitColors and the bindings skip the
		/// flap.
		/// </summary>
		private void RemoveFilterFlapView()
		{

			FilterView.BackgroundTouched -= CloseFilterView;
			FilterView.LastNodeReached -= CloseFilterView;

			FilterFlapView.RemoveFromParent();
			FilterView.RemoveFromParent();

			FilterFlapView.Dispose();
			FilterView.Dispose();

			FilterFlapView = null;
			FilterView = null;
		}

		/// <summary>
		/// After the base disposal, only the event handlers are unhooked, and only if a flap is
		/// still present.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (FilterView != null) {
				FilterView.BackgroundTouched -= CloseFilterView;
				FilterView.LastNodeReached -= CloseFilterView;
			}
		}

        /// <summary>
        /// These are protected so that subclasses can change the label text and the refresh
        /// behaviour after the view is created.
        /// </summary>
        protected SwipeRefreshLayout RefreshLayout { get; private set; }
		protected TextView NoCoversAvailableLabel { get; private set; }
		private FlapView FilterFlapView { get; set; }
		private CoversFilterView FilterView { get; set; }
		protected override int LayoutResId { get { return Resource.Layout.fragment_covers; } }

        private RecyclerView _recyclerView;
        private CoversRecyclerAdapter _adapter;
        private WrapXAdapter _wrapAdapter;
        private RecyclerViewOnScrollListener _scrollListener;
        /// <summary>
        /// Holds the id only on the instance created by InstantiateDefault. A recreated fragment
        /// reads it from Arguments instead.
        /// </summary>
        private long _categoryId;
        private CompositeDisposable _viewDisposables;
        /// <summary>
        /// The same key is used both to write the id and to read it in CreateViewModel.
        /// </summary>
        protected const string CategoryIdArgumentKey = "categoryId";
	}
}

/*
 * A grid of search results with blurred header cards between groups, bound to a search results
 * view model. The constructors inflate the layout and, when attributes are given, read
 * isMainSearch and searchType, which CreateViewModel passes on. OnLoadView wires up the count
 * label, refresh spinner, recycler view, color updates and click stream. OnViewModelAttached
 * subscribes to the view model's progress flag, group indexes, group items, result list and count
 * text, and applies each on the main scheduler. Results and section headers come from two adapters
 * merged by WrapXAdapter. The divider decoration and the sections adapter share one grid layout
 * manager and one set of shifted section indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Services.Search;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using DorleVan.UI.Android.Utils;
using Android.Views;
using Android.Views.Accessibility;
using System.Reactive.Disposables;
using Genesis.Logging;
using View = Android.Views.View;

namespace DorleVan.UI.Android.Views.Search
{
	public class SearchResultsView : LinearLayoutBase<ISearchResultsViewModel>
	{
		TabType _searchType;
		TextView _resultsCountLabel;
		SwipeRefreshLayout _refreshLayout;
		RecyclerView _recyclerView;
		SearchResultsRecyclerAdapter _adapter;
		WrapXAdapter _wrapAdapter;
		BlurredImageSectionAdapter _sectionsAdapter;
		GridLayoutManager _gridLayoutManager;
		GridDividerItemDecoration _gridDividerDecoration;

		public SearchResultsView(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		/// <summary>
		/// No attributes are read here, so the search type stays at TabType value 0 and
		/// IsMainSearch stays false unless it is set.
		/// </summary>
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

		void Initialize(Context context)
		{
			Inflate(context, Resource.Layout.SearchResultsView, this);
			Orientation = global::Android.Widget.Orientation.Vertical;
		}

		void InitAttributeSet(Context context, IAttributeSet attrs)
		{
			var attributes = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.SearchResultsView, 0, 0);
			try
			{
				IsMainSearch = attributes.GetBoolean(Resource.Styleable.SearchResultsView_isMainSearch, false);
				// The integer attribute is cast directly to TabType; a missing attribute gives 0.
				_searchType = (TabType)attributes.GetInt(Resource.Styleable.SearchResultsView_searchType, 0);
			}
			finally
			{
				attributes.Recycle();
			}
		}

		protected override ISearchResultsViewModel CreateViewModel()
		{
			// The Perf scope wraps only the constructor call and ends when the using block exits.
			using (LoggerService.Current.GetLogger(GetType())
					.Perf($"Create {typeof(SearchResultsViewModel).FullName}"))
				return new SearchResultsViewModel(IsMainSearch, _searchType, null, null);
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			InitResultsCountLabel();
			InitRefreshLayout();
			InitRecyclerView();
			InitColors(disposables);
			InitClickedSearchResults();
		}

		void InitResultsCountLabel()
		{
			_resultsCountLabel = FindViewById<TextView>(Resource.Id.SearchResults_ResultsCount);
		}

		void InitRefreshLayout()
		{
			_refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.SearchResults_RefreshLayout);
			//The progress indicator is controlled by the view model, not the user
			_refreshLayout.Enabled = false;
		}

		void InitRecyclerView()
		{
			// The span count comes from an integer resource that can vary by configuration;
			// OnConfigurationChanged reloads it.
			var spans = Resources.GetInteger(Resource.Integer.SearchResultsSpacesLandscape);
			_recyclerView = FindViewById<RecyclerView>(Resource.Id.SearchResults_Results);
			_gridLayoutManager = new GridLayoutManager(Context, spans);
			_adapter = new SearchResultsRecyclerAdapter();
			// The same GridLayoutManager goes to the sections adapter and the divider decoration,
			// so a span change reaches all of them.
			_sectionsAdapter = new BlurredImageSectionAdapter(_gridLayoutManager);
			_wrapAdapter = new WrapXAdapter(_adapter, _sectionsAdapter, _recyclerView, typeof(BlurredImageSectionView));
			_gridDividerDecoration = new GridDividerItemDecoration(_gridLayoutManager, GetDividerDrawable());

			_recyclerView.SetAdapter(_wrapAdapter);
			_recyclerView.SetLayoutManager(_gridLayoutManager);
			_recyclerView.AddItemDecoration(_gridDividerDecoration);
		}

		Drawable GetDividerDrawable()
		{
			return UiUtils.GetTintedDrawable(Context, Resource.Drawable.grid_items_divider, ColorsDictionary.SearchResultPageDivider);
		}

		void InitColors(CompositeDisposable disposables)
		{
			// StartWith applies the colors once right away and again on every color change signal,
			// on the main scheduler because the block touches views.
			ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default)
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(_ =>
				{
					_resultsCountLabel.SetTextColor(ColorsDictionary.SearchResultsHeaderText);
					_refreshLayout.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
					_refreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid());
					// The decoration is removed and re-added around the drawable swap, and the
					// adapter is told everything changed, so the list redraws with the new divider
					// and colors.
					_recyclerView.RemoveItemDecoration(_gridDividerDecoration);
					_gridDividerDecoration.SetDividerDrawable(GetDividerDrawable());
					_recyclerView.AddItemDecoration(_gridDividerDecoration);
					_wrapAdapter.NotifyDataSetChanged();
				}).DisposeWith(disposables);
		}

		void InitClickedSearchResults()
		{
			// Each clicked position is looked up in the view model's SearchResults at click time,
			// not when this stream is built.
			ClickedSearchResults = _wrapAdapter.ClickedPosition.Select(x => ViewModel.SearchResults[x]);	
		}
		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// The subscriptions are set up on the binding scheduler, and each value is moved back
			// to the main scheduler before it reaches a view.
			Schedulers.BindingScheduler.Schedule(() =>
			{
				this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(ShowProgressIndicator)
					.DisposeWith(disposables);

				// Nulls are dropped before the distinct filter, so an unset collection never
				// reaches ApplySectionIndexes.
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
			// Refreshing is posted to the view's queue rather than set immediately; the list is
			// dimmed to 30% opacity while loading.
			_refreshLayout.Post(() => _refreshLayout.Refreshing = isShowing);
			_recyclerView.Alpha = isShowing ? .3f : 1f;
		}

		void ApplySectionIndexes(IEnumerable<int> indexes)
		{
			// Each index is shifted by its position so it also counts the headers placed before
			// it: indexes 0, 3, 5 become 0, 4, 7.
			var newIndexes = indexes.Select((x, i) => x + i).ToArray();
			_gridDividerDecoration.SectionIndexes = newIndexes;
			_sectionsAdapter.SectionIndexes = newIndexes;
		}

		void ApplySectionItems(IEnumerable<IGrouping<long, SearchResult>> groups)
		{
			// Only the first result of each group becomes its header card; First throws on an
			// empty group.
			_sectionsAdapter.SectionItems = groups.Select(x => x.Select(BlurredImageItem.From).First()).ToArray();
		}

		protected override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			// After a configuration change the span count is reread and the results adapter is
			// notified, so cells redraw for the new column count.
			_gridLayoutManager.SpanCount = Resources.GetInteger(Resource.Integer.SearchResultsSpacesLandscape);
			_adapter.NotifyDataSetChanged();
		}

		/// <summary>
		/// The getter is private; the value is only read by CreateViewModel.
		/// </summary>
		public bool IsMainSearch { private get; set; }
		/// <summary>
		/// Assigned in OnLoadView and null until then.
		/// </summary>
		public IObservable<SearchResult> ClickedSearchResults { get; private set; }
	}
}

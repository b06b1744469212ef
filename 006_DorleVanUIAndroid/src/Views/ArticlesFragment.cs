/*
 * Shows a grid of articles for one category, with pull-to-refresh, paging on scroll and an
 * optional category filter flap. The category id travels through the fragment's arguments bundle
 * into CreateViewModel, which builds one category selector that the view model and the filter view
 * share. OnLoadView looks up and sets up the views before coloring them, and OnViewModelAttached
 * then wires scroll and refresh events to view model commands and view model properties back to
 * the views. Subscriptions tied to the view go into the view's CompositeDisposable, and the filter
 * flap is built and torn down as ShowsFilterFlapView changes.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using Genesis.Logging;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using DorleVan.Shared;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using static DorleVan.Shared.Services.Categories.ArticleCategorySelector; 
using DorleVan.Shared.Models.Articles;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;

namespace DorleVan.UI.Android.Views
{
	public sealed class ArticlesFragment : FragmentBase<IArticlesViewModel>
	{
		/// <summary>
		/// Category to show; it stays 0 unless InstantiateDefault sets it or CreateViewModel reads
		/// it from the arguments bundle.
		/// </summary>
		long _categoryId;
		const string CategoryIdKey = "category_id";
		/// <summary>
		/// The same selector instance goes to the view model and to each filter view, so both work
		/// on one category selection.
		/// </summary>
		IArticleCategorySelector _categorySelector;
		/// <summary>
		/// Disposables of the current view, kept so that the label and color subscriptions end
		/// together with the view.
		/// </summary>
		CompositeDisposable _viewDisposables;

		ArticlesRecyclerAdapter _adapter;
		WrapXAdapter _wrapAdapter;
		RecyclerViewOnScrollListener _scrollListener;


		#region [Lifecycle] 구현

		public static ArticlesFragment InstantiateDefault(Context context, long categoryId)
		{
			var fragment = (ArticlesFragment)Fragment.Instantiate(context, Java.Lang.Class.FromType(typeof(ArticlesFragment)).Name);
			fragment._categoryId = categoryId;
			// The id is also written to the arguments bundle, which the fragment keeps when it is
			// recreated; a recreated instance starts with the field at 0 and gets the id back in
			// CreateViewModel.
			var args = new Bundle();
			args.PutLong(CategoryIdKey, categoryId);
			fragment.Arguments = args;
			return fragment;
		}

		/// <summary>
		/// The framework needs a parameterless constructor to create the fragment by class name, as
		/// Fragment.Instantiate does above.
		/// </summary>
		public ArticlesFragment()
		{
		}

		/// <summary>
		/// Used by the .NET Android runtime to wrap an existing Java instance.
		/// </summary>
		public ArticlesFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

        #endregion

		#region [Lifecycle-Core] 구현

		protected override IArticlesViewModel CreateViewModel()
		{
			// Measures how long building the view model takes; the scope ends when the method
			// returns.
			using var perf = LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(ArticlesViewModel).FullName);

			// The bundle value wins, and the field is only the fallback when the key is missing;
			// with no arguments at all the field is used as it stands.
			if(Arguments != null)
				_categoryId = Arguments.GetLong(CategoryIdKey, _categoryId);
			_categorySelector = new ArticleCategorySelector(_categoryId);
			return new ArticlesViewModel(_categorySelector);
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			// Stored first because InitViews reads it for the label subscription.
			_viewDisposables = disposables;
			InitViews();
			// Must come after InitViews, because the color subscription touches RefreshLayout and
			// NoArticlesAvailableLabel at once.
			InitColors();
		}

		#endregion

		#region [Methods] 구현

		#region Views

		SwipeRefreshLayout RefreshLayout { get; set; }

		void InitViews()
		{
			InitRefreshLayout();
			InitRecyclerView();
			InitNoArticlesAvailableLabel();
		}

		void InitRefreshLayout()
		{
			RefreshLayout = Layout.FindViewById<SwipeRefreshLayout>(Resource.Id.RefreshLayout);
			// Lets the spinner scale in and come to rest top_bar_height pixels from the top of the
			// layout.
			RefreshLayout.SetProgressViewEndTarget(true, Resources.GetDimensionPixelSize(Resource.Dimension.top_bar_height));
		}

		void InitRecyclerView()
		{
			// The cast drops the fractional part of the dimension in pixels.
			int itemSpacingPixel = (int) Resources.GetDimension(Resource.Dimension.activity_vertical_margin);
			int horizontalItemCount = Resources.GetInteger(Resource.Integer.general_column_count);

			var recyclerView = Layout.FindViewById<RecyclerView>(Resource.Id.RecyclerView);
			var layoutManager = new GridLayoutManager(Activity, horizontalItemCount);
			_adapter = new ArticlesRecyclerAdapter(Activity);
			_wrapAdapter = new WrapXAdapter(_adapter, recyclerView);
			// The scroll listener is built on the same layout manager the list uses;
			// OnViewModelAttached turns its ScrolledToBottom event into page fetches.
			_scrollListener = new RecyclerViewOnScrollListener(layoutManager);

			recyclerView.SetLayoutManager(layoutManager);
			recyclerView.SetAdapter(_wrapAdapter);
			recyclerView.AddOnScrollListener(_scrollListener);
			// The decoration gets the same column count as the grid, and IncludeEdge adds the
			// spacing on the outer edges as well.
			recyclerView.AddItemDecoration(new SpacingItemDecoration.Builder(horizontalItemCount)
				.FirstTopSpacing(itemSpacingPixel)
				.BottomSpacing(itemSpacingPixel)
				.LeftSpacing(itemSpacingPixel)
				.RightSpacing(itemSpacingPixel)
				.IncludeEdge(true)
				.Build()
			);
		}

        TextView NoArticlesAvailableLabel { get; set; }

		void InitNoArticlesAvailableLabel()
		{
			var screenHeight = Resources.DisplayMetrics.HeightPixels;
			// Captured now because the delayed callback runs later and must tie its subscription
			// to this view's disposables.
			var disposables = _viewDisposables;
            NoArticlesAvailableLabel = Layout.FindViewById<TextView>(Resource.Id.NoArticlesAvailableLabel);
            NoArticlesAvailableLabel.Text = Translations.no_articles_available;
			// Waits 500 ms so the layout has a position on screen before it is measured.
			NoArticlesAvailableLabel.PostDelayed(() =>
			{
				// Example: screen 2000 px and layout top at 200 give a container of 1800; with
				// toolbar offset 0 and a 60 px label, TranslationY is 900 − 30 = 870, and at
				// offset 400 it becomes 700 − 30 = 670. StartWith(0f) places the label before any
				// toolbar signal arrives.
				var containerHeight = screenHeight - Layout.GetLocationOnScreen().Y;
				Locator.Current.GetService<IMessageBus>()
					   .Listen<CollapsingToolbarScrollSignal>()
					   .Select(x => x.Y)
					   .StartWith(0f)
					   .Subscribe(y => NoArticlesAvailableLabel.TranslationY = (containerHeight - y) / 2 - NoArticlesAvailableLabel.Height / 2f)
					   .DisposeWith(disposables);
			}, 500L);
		}

		FlapView FilterFlapView { get; set; }

		ArticlesFilterView FilterView { get; set; }

		void InitColors()
		{
			// StartWith applies the current colors at once, and each later color change applies
			// them again on the main thread.
			ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default)
                            .ObserveOn(Schedulers.MainScheduler)
                            .SubscribeSafe(_ =>
			{
				RefreshLayout.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
				RefreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid());

				NoArticlesAvailableLabel.SetTextColor(ColorsDictionary.KioskText);

				// The flap exists only while the filter is shown; when it is created later,
				// AddFilterFlapView applies the colors itself.
				if(FilterFlapView != null)
				{
					FilterFlapView.SetBackgroundColor(ColorsDictionary.FlapBackground.ToAndroid());
					FilterFlapView.SetTitleColor(ColorsDictionary.FlapText.ToAndroid());

					FilterView.ReloadData();
				}
			}).DisposeWith(_viewDisposables);
		}

		#endregion

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// The event wiring runs on the main scheduler because it touches the adapter, the
			// scroll listener and the refresh layout.
			Scheduler.Schedule(Schedulers.MainScheduler, () =>
			{
				ViewModel.ClickedItemIndex = _wrapAdapter.ClickedPosition;

				// Each scroll to the bottom runs the next-page command, and SelectMany subscribes
				// to each run.
				Observable.FromEventPattern(_scrollListener, "ScrolledToBottom")
						  .SelectMany(_ => ViewModel.FetchNextArticlesPageCommand.Execute())
						  .SubscribeSafe().DisposeWith(disposables);

				Observable.FromEventPattern(RefreshLayout, "Refresh")
						  .ToSignal()
						  .SubscribeSafe(_ => ViewModel.FetchTORDENIADataCommand.ExecuteNow(disposables))
						  .DisposeWith(disposables);
			});

			// The bindings are set up on the binding scheduler, but each one moves its values to
			// the main scheduler before it touches a view.
			Scheduler.Schedule(Schedulers.BindingScheduler, () =>
			{
				this.WhenAnyValue(x => x.ViewModel.Articles)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(SetArticles)
					.DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.ShowsNoArticlesAvailableText)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => NoArticlesAvailableLabel.Visibility = x)
					.DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => RefreshLayout.Post(() => RefreshLayout.Refreshing = x))
					.DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.ShowsFilterFlapView)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(TryHandleFilterFlapViewVisibility)
					.DisposeWith(disposables);

				// Observed on the main thread before the filter, so the FilterFlapView check runs
				// on the thread that adds and removes the flap; the title is shown in upper case.
				this.WhenAnyValue(x => x.ViewModel.CurrentCategory, x => x.ViewModel.ShowsFilterFlapView)
					.ObserveOn(Schedulers.MainScheduler)
					.Where(x => x.Item1 != null && x.Item2 && FilterFlapView != null)
					.SubscribeSafe(x => FilterFlapView.Title = x.Item1.Title?.ToUpper())
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// Any exception from adding or removing the flap is logged as a warning and goes no
		/// further into the subscription.
		/// </summary>
		void TryHandleFilterFlapViewVisibility(bool isVisible)
		{
			try
			{
				HandleFilterFlapViewVisibility(isVisible);
			}
			catch(Exception ex)
			{
                LoggerService.Current.GetLogger(nameof(ArticlesFragment)).Warn(ex, "Exception caught when handling filter flap view: ");
            }
		}

		void HandleFilterFlapViewVisibility(bool isVisible)
		{
			if(isVisible)
			{
				AddFilterFlapView();
				return;
			}

			RemoveFilterFlapView();
		}

		void AddFilterFlapView()
		{
			// The filter view works on the fragment's shared category selector, so a selection
			// made in it reaches the view model.
			FilterView = new ArticlesFilterView(Activity, _categorySelector, true);
			FilterFlapView = new FlapView(Activity);
			FilterFlapView.ContentView = FilterView;
			FilterFlapView.Title = ViewModel?.CurrentCategory?.Title?.ToUpper();
			// Colors are set here because the color subscription reaches the flap only on later
			// color changes.
			FilterFlapView.SetBackgroundColor(ColorsDictionary.FlapBackground.ToAndroid());
			FilterFlapView.SetTitleColor(ColorsDictionary.FlapText.ToAndroid());
			FilterFlapView.SetAccessibilityHint(Translations.acc_hint_category_filter);
			// Touching the background, or reaching the last node of the filter, closes the flap.
			FilterView.BackgroundTouched += CloseFilterView;
			FilterView.LastNodeReached += CloseFilterView;
			Layout.AddView(FilterFlapView);
		}

		void CloseFilterView(object sender, EventArgs e)
		{
			FilterFlapView.Close();
		}

		/// <summary>
		/// Handlers are removed before disposing so a disposed flap never receives a close call.
		/// The properties are cleared afterwards.
		/// </summary>
		void RemoveFilterFlapView()
		{
			FilterView.BackgroundTouched -= CloseFilterView;
			FilterView.LastNodeReached -= CloseFilterView;
			FilterFlapView.RemoveFromParent();
			FilterView.RemoveFromParent();
			FilterFlapView.Dispose();
			FilterView.Dispose();
			// With the properties null, the color subscription and the title binding skip the
			// flap.
			FilterFlapView = null;
			FilterView = null;
		}

		void SetArticles(IList<Article> articles)
		{
			// Each new list from the view model replaces the adapter's items as a whole.
			_adapter.Items = articles;
		}

		protected override int LayoutResId => Resource.Layout.fragment_articles;

		protected override void Dispose(bool disposing)
		{
			// Even after disposal, the filter view's handlers are removed if the flap is still
			// present.
			base.Dispose(disposing);

			if(FilterView != null)
			{
				FilterView.BackgroundTouched -= CloseFilterView;
				FilterView.LastNodeReached -= CloseFilterView;
			}
		}

		#endregion
	}
}

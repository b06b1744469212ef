/*
 * Shows a grid of articles bound to an IArticlesViewModel, with pull-to-refresh, paging when the
 * list is scrolled to its end, an empty-state label and an optional category filter flap.
 * OnLoadView finds and configures the views and stores the view-lifetime disposables that
 * InitNoArticlesAvailableLabel and InitColors attach to. OnViewModelAttached then turns input
 * events into view model commands on the main scheduler and binds view model properties back to
 * the views. The filter flap is built when ShowsFilterFlapView becomes true and torn down when it
 * becomes false, so FilterFlapView and FilterView are null while it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Articles;
using DorleVan.ViewModels;
using DorleVan.UI.Droid.Adapters;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Droid.Source.Adapters;
using DorleVan.UI.Droid.Source.Controls;
using DorleVan.UI.Droid.Source.ViewUtils;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using ReactiveUI;
using Splat;
using Xamarin.Forms.Platform.Android;

namespace DorleVan.UI.Droid.Source.Views
{
	public sealed class ArticlesFragment : FragmentBase<IArticlesViewModel>
	{
		/// <summary>
		/// Creates the fragment through Fragment.Instantiate using the Java class name of
		/// ArticlesFragment; the as-cast yields null if the instance is of another type.
		/// </summary>
		public static ArticlesFragment InstantiateDefault(Android.Content.Context context) =>
			Fragment.Instantiate(context, Java.Lang.Class.FromType(typeof(ArticlesFragment)).Name) as ArticlesFragment;

		public ArticlesFragment()
		{
		}

		public ArticlesFragment(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		private SwipeRefreshLayout RefreshLayout { get; set; }

		private FlapView FilterFlapView { get; set; }
		private ArticlesFilterView FilterView { get; set; }
		private ArticlesRecyclerAdapter _adapter;
		private WrapXAdapter _wrapAdapter;
		private RecyclerViewOnScrollListener _scrollListener;
		private TextView NoArticlesAvailableLabel { get; set; }
		/// <summary>
		/// Holds the disposables passed to OnLoadView so subscriptions made later, including the
		/// delayed one for the empty-state label, end with the view.
		/// </summary>
		private CompositeDisposable _viewDisposables;

		protected override IArticlesViewModel CreateViewModel()
		{
			// The perf scope covers only the view model constructor and is disposed as soon as it
			// returns.
			using (Genesis.Logging.LoggerExtensions.Perf(Genesis.Logging.LoggerService.Current.GetLogger(GetType()), "Create " + typeof(ArticlesViewModel).FullName))
			{
				return new ArticlesViewModel();
			}
		}

		protected override int LayoutResId => Resource.Layout.fragment_articles;

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			// Must be assigned before InitViews and InitColors, because both attach subscriptions
			// to it.
			_viewDisposables = disposables;
			InitViews();
			InitColors();
		}

		private void InitViews()
		{
			InitRefreshLayout();
			InitRecyclerView();
			InitNoArticlesAvailableLabel();
		}

		private void InitRefreshLayout()
		{
			RefreshLayout = ((View)Layout).FindViewById<SwipeRefreshLayout>(Resource.Id.RefreshLayout);
			// Moves the refresh spinner's resting position down by the refreshlayout_offset
			// dimension; the true argument lets the spinner scale while it moves.
			RefreshLayout.SetProgressViewEndTarget(true, Resources.GetDimensionPixelSize(Resource.Dimension.refreshlayout_offset));
		}

		private void InitRecyclerView()
		{
			// The same column count feeds both the grid layout manager and the spacing decoration,
			// so spacing and columns stay in step.
			var cols = Resources.GetInteger(Resource.Integer.ArticlesColumns);
			var spacing = (int)Resources.GetDimension(Resource.Dimension.spacing);

			var recyclerView = ((View)Layout).FindViewById<RecyclerView>(Resource.Id.RecyclerView);
			var layoutManager = new GridLayoutManager(Activity, cols);
			_adapter = new ArticlesRecyclerAdapter(Activity);
			// The RecyclerView is given the wrapping adapter, while items are later set on
			// _adapter and click positions read from _wrapAdapter.
			_wrapAdapter = new WrapXAdapter(_adapter, recyclerView);
			// Shares the grid's layout manager; its ScrolledToBottom event drives paging in
			// OnViewModelAttached.
			_scrollListener = new RecyclerViewOnScrollListener(layoutManager);

			recyclerView.SetLayoutManager(layoutManager);
			recyclerView.SetAdapter(_wrapAdapter);
			recyclerView.AddOnScrollListener(_scrollListener);
			recyclerView.AddItemDecoration(new SpacingItemDecoration.Builder(cols)
				.FirstTopSpacing(spacing)
				.BottomSpacing(spacing)
				.LeftSpacing(spacing)
				.RightSpacing(spacing)
				.IncludeEdge(true)
				.Build());
		}

		private void InitNoArticlesAvailableLabel()
		{
			var screenHeight = Resources.DisplayMetrics.HeightPixels;

			NoArticlesAvailableLabel = ((View)Layout).FindViewById<TextView>(Resource.Id.NoArticlesAvailableLabel);
			NoArticlesAvailableLabel.Text = Translations.no_articles_available;
			// Copied into a local so the delayed callback adds its subscription to this view's
			// disposables.
			var viewDisposables = _viewDisposables;

			((View)NoArticlesAvailableLabel).PostDelayed(() =>
			{
				// After the 500 ms delay, containerHeight is the screen height below the top of
				// Layout. Example: screen 2000 px, Layout at Y 400, label 100 px high:
				// containerHeight is 1600, so with y at 0 the label's TranslationY is 800 - 50 =
				// 750, centring it in that space; a toolbar signal of y 200 moves it to 700 - 50 =
				// 650.
				var containerHeight = screenHeight - Layout.GetLocationOnScreen().Y;
				// StartWith(0f) places the label once straight away, before any toolbar scroll
				// signal arrives.
				Locator.Current.GetService<IMessageBus>().Listen<CollapsingToolbarScrollSignal>()
					.Select(x => x.Y)
					.StartWith(0f)
					.Subscribe(y =>
					{
						((View)NoArticlesAvailableLabel).TranslationY = ((containerHeight - y) / 2f) - ((View)NoArticlesAvailableLabel).Height / 2f;
					})
					.DisposeWith(viewDisposables);
			}, 500);
		}

		private void InitColors()
		{
			// StartWith applies the current colors once immediately, then again on each color
			// change, always on the main scheduler.
			ColorsDictionary.ColorChangedSignals
				.StartWith(Unit.Default)
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(_ =>
				{
					RefreshLayout.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
					RefreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid());
					NoArticlesAvailableLabel.SetTextColor(ColorsDictionary.KioskText);

					// The flap exists only while shown, so its colors and the filter list are
					// refreshed only then.
					if (FilterFlapView != null)
					{
						FilterFlapView.SetBackgroundColor(ColorsDictionary.FlapBackground.ToAndroid());
						FilterFlapView.SetTitleColor(ColorsDictionary.FlapText.ToAndroid());
						FilterView.ReloadData();
					}
				})
				.DisposeWith(_viewDisposables);
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			// Event wiring runs on the main scheduler; the property bindings below run on the
			// binding scheduler and hop to the main scheduler before touching views.
			Schedulers.MainScheduler.Schedule(() =>
			{
				ViewModel.ClickedItemIndex = _wrapAdapter.ClickedPosition;

				// Each ScrolledToBottom event executes FetchNextArticlesPageCommand, and
				// SelectMany merges every execution into one subscription.
				Observable.FromEventPattern(_scrollListener, "ScrolledToBottom")
					.SelectMany(_ => ViewModel.FetchNextArticlesPageCommand.Execute())
					.SubscribeSafe()
					.DisposeWith(disposables);

				// The pull-to-refresh gesture runs FetchTORDENIADataCommand, tied to the same
				// disposables.
				Observable.FromEventPattern(RefreshLayout, "Refresh")
					.ToSignal()
					.SubscribeSafe(_ =>
					{
						ViewModel.FetchTORDENIADataCommand.ExecuteNow(disposables);
					})
					.DisposeWith(disposables);
			});

			Schedulers.BindingScheduler.Schedule(() =>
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

				// Post queues the Refreshing change on the view's message queue instead of
				// applying it inside the subscription.
				this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => ((View)RefreshLayout).Post(() => RefreshLayout.Refreshing = x))
					.DisposeWith(disposables);

				// Goes through TryHandleFilterFlapViewVisibility, so an exception while adding or
				// removing the flap is dropped and the binding keeps running.
				this.WhenAnyValue(x => x.ViewModel.ShowsFilterFlapView)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(TryHandleFilterFlapViewVisibility)
					.DisposeWith(disposables);

				// Updates the title only while a category exists, the flap is meant to be shown
				// and the flap object has been built; AddFilterFlapView sets the first title
				// itself.
				this.WhenAnyValue(x => x.ViewModel.CurrentCategory, x => x.ViewModel.ShowsFilterFlapView)
					.ObserveOn(Schedulers.MainScheduler)
					.Where(x => x.Item1 != null && x.Item2 && FilterFlapView != null)
					.SubscribeSafe(x =>
					{
						FilterFlapView.Title = x.Item1.Title?.ToUpper();
					})
					.DisposeWith(disposables);
			});
		}

		private void TryHandleFilterFlapViewVisibility(bool isVisible)
		{
			try
			{
				HandleFilterFlapViewVisibility(isVisible);
			}
			catch (Exception)
			{
			}
		}

		private void HandleFilterFlapViewVisibility(bool isVisible)
		{
			if (isVisible)
			{
				AddFilterFlapView();
				return;
			}
			RemoveFilterFlapView();
		}

		/// <summary>
		/// Each call builds a fresh filter view and flap and adds them to Layout; the flap closes
		/// when the filter reports a background touch or reaching its last node.
		/// </summary>
		private void AddFilterFlapView()
		{
			FilterView = new ArticlesFilterView(Activity);
			FilterFlapView = new FlapView(Activity);
			FilterFlapView.ContentView = FilterView;
			FilterFlapView.Title = ViewModel?.CurrentCategory?.Title?.ToUpper();
			FilterFlapView.SetBackgroundColor(ColorsDictionary.FlapBackground.ToAndroid());
			FilterFlapView.SetTitleColor(ColorsDictionary.FlapText.ToAndroid());
			FilterFlapView.SetAccessibilityHint(Translations.acc_hint_category_filter);

			FilterView.BackgroundTouched += CloseFilterView;
			FilterView.LastNodeReached += CloseFilterView;

			Layout.AddView(FilterFlapView);

		}

		private void CloseFilterView(object sender, EventArgs e)
		{
			FilterFlapView.Close();
		}

		/// <summary>
		/// Reverses AddFilterFlapView: unhooks the handlers, detaches and disposes both views, then
		/// nulls the fields so the color and title code skip the flap. When no flap exists,
		/// FilterView is null and the first line throws; TryHandleFilterFlapViewVisibility catches
		/// that.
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

		private void SetArticles(IList<Article> articles)
		{
			// Called on the main scheduler from the Articles binding.
			_adapter.Items = articles;
		}

		/// <summary>
		/// After base disposal, unhooks the filter handlers if a flap still exists.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (FilterView != null)
			{
				FilterView.BackgroundTouched -= CloseFilterView;
				FilterView.LastNodeReached -= CloseFilterView;
			}
		}
	}
}

/*
 * Wraps a TreeMenuView of story sections in a frame layout bound to an IStoriesFilterViewModel and
 * raises BackgroundTapped and LastNodeReached for a host view to act on. OnLoadView builds the
 * tree menu and a touch listener that reports taps outside its items. OnViewModelAttached then
 * passes the menu's NodeSelected events to the view model and pushes the view model's CurrentNode
 * back into the menu.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Droid.Source.ViewUtils;
using DorleVan.UI.Droid.Source.ViewUtils.ViewExtensions;
using DorleVan.UI.Utils;
using DorleVan.Models.Stories;
using DorleVan.ViewModels;
using ReactiveUI;
using TreeMenuView.Android;
using TreeMenuView.Shared.Models;
using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Droid.Source.Views
{
	public sealed partial class StoriesFilterView : FrameLayoutBase<IStoriesFilterViewModel>
	{
		#region constructors
		public StoriesFilterView(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		public StoriesFilterView(Context context, bool autoCreateViewModel = true)
			: base(context, autoCreateViewModel)
		{
		}

		public StoriesFilterView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public StoriesFilterView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
		}
		#endregion

		private TreeMenuView<StorySection, string> _treeMenu;
		private RecyclerView.IOnItemTouchListener _itemTouchListener;

		protected override IStoriesFilterViewModel CreateViewModel() => new StoriesFilterViewModel();

		public event EventHandler BackgroundTapped;
		public event EventHandler LastNodeReached;

		public void ReloadData()
		{
			_treeMenu?.ReloadData();
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
            var cellTopSpacing = Resources.GetDimensionPixelSize(Resource.Dimension.treemenu_cell_top_spacing);

			_treeMenu = new TreeMenuView<StorySection, string>(
				Context,
				(_, __) => new TreeMenuCell<StorySection, string>(Context),
                cellTopSpacing
			);
			// The listener raises BackgroundTapped; it is kept in a field so Dispose can remove
			// it.
			_itemTouchListener = new RecyclerViewOutSideTouchListener(() => BackgroundTapped?.Invoke(this, EventArgs.Empty));
			_treeMenu.AddOnItemTouchListener(_itemTouchListener);
			AddView(_treeMenu, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			Schedulers.BindingScheduler.Schedule(() =>
			{
				// Assigns an observable, not a value: the view model receives every NodeSelected
				// event of the menu from this stream.
				ViewModel.SelectedNode = Observable.FromEventPattern<TreeNode<StorySection, string>>(_treeMenu, nameof(TreeMenuView<StorySection, string>.NodeSelected))
					.Select(x => x.EventArgs);

				// Non-null nodes are announced first, then set on the menu only when their data
				// differs from the menu's current node, so a node the menu just selected does not
				// trigger another reload.
				this.WhenAnyValue(x => x.ViewModel.CurrentNode)
					.WhereNotNull()
					.Do(AnnounceSelectedNode)
					.Where(x => _treeMenu.CurrentNode == null || !x.IsDataCompletelyEqual(_treeMenu.CurrentNode))
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(SetCurrentNode)
					.DisposeWith(disposables);
				
				// Only true values raise LastNodeReached, and they do so on the main scheduler.
				this.WhenAnyValue(x => x.ViewModel.HasReachedLastNode)
					.ObserveOn(Schedulers.MainScheduler)
					.WhereIsTrue()
					.SubscribeSafe(_ => LastNodeReached?.Invoke(this, EventArgs.Empty))
					.DisposeWith(disposables);
			});
		}

		private void SetCurrentNode(TreeNode<StorySection, string> node)
		{
			_treeMenu.CurrentNode = node;
			_treeMenu.ReloadData();
		}

		/// <summary>
		/// The null-conditional covers the case where OnLoadView never ran and the menu was never
		/// built.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			_treeMenu?.RemoveOnItemTouchListener(_itemTouchListener);
		}
	}
}

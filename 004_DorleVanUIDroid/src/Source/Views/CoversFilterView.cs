/*
 * Hosts a tree menu of cover categories and binds it to a view model in both directions. The menu
 * is created in every constructor and added to the layout on load. When the view model is
 * attached, the menu's NodeSelected events become the view model's SelectedNode stream, and the
 * view model's CurrentNode is pushed back into the menu. A true HasReachedLastNode is re-raised as
 * LastNodeReached. All subscriptions are kept in the disposables passed to OnViewModelAttached.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using DorleVan.Models.Categories;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;

using TreeMenu = TreeMenuView.Android.TreeMenuView<DorleVan.Models.Categories.CoverCategory, long>;

namespace DorleVan.UI.Droid.Source.Views
{
    public sealed partial class CoversFilterView : FrameLayoutBase<ICoversFilterViewModel>
    {
        private TreeMenu _treeMenu;

        public CoversFilterView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            InitTreeMenu();
        }
        
        public CoversFilterView(Context context, bool autoCreateViewModel = true) : base(context, autoCreateViewModel)
        {
            InitTreeMenu();
        }

        public CoversFilterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitTreeMenu();
        }

        public CoversFilterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitTreeMenu();
        }

        protected override ICoversFilterViewModel CreateViewModel()
        {
            return new CoversFilterViewModel();
        }

        private void InitTreeMenu()
        {
            var rowHeight = Resources.GetDimensionPixelSize(Resource.Dimension.Library_list_item_height);
            // Every row is a new TreeMenuCell whatever the two factory arguments are. The menu is
            // given the same row-height dimension that the cell uses for its own height.
            _treeMenu = new TreeMenu(Context, (_, __) => new TreeMenuCell<CoverCategory, long>(Context), rowHeight);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            AddView(_treeMenu, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // The bindings are set up on the binding scheduler; only delivery into the menu and
            // the event is moved to the main scheduler.
            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {
                // This assigns a stream rather than a node: each NodeSelected event yields its
                // node argument. The event is found by its name string, so that string must match
                // the menu's event name.
                ViewModel.SelectedNode = Observable.FromEventPattern<TreeMenuView.Shared.Models.TreeNode<CoverCategory, long>>(_treeMenu, "NodeSelected")
                    .Select(x => x.EventArgs);

                this.WhenAnyValue(x => x.ViewModel.CurrentNode)
                    .WhereNotNull()
                    .Do(AnnounceSelectedNode)
                    .Where(x => _treeMenu.CurrentNode == null || !x.IsDataCompletelyEqual(_treeMenu.CurrentNode))
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetCurrentNode)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.HasReachedLastNode)
                    .ObserveOn(Schedulers.MainScheduler)
                    .WhereIsTrue()
                    .SubscribeSafe(_ => LastNodeReached?.Invoke(this, EventArgs.Empty))
                    .DisposeWith(disposables);
            });
        }

        private void SetCurrentNode(TreeMenuView.Shared.Models.TreeNode<CoverCategory, long> node)
        {
            _treeMenu.CurrentNode = node;
            // The reload after the assignment is what redraws the rows for the new node.
            _treeMenu.ReloadData();
        }

        public void ReloadData()
        {
            // The null-conditional call tolerates a missing menu, although every constructor sets
            // it.
            _treeMenu?.ReloadData();
        }

        public event EventHandler BackgroundTouched
        {
            // Handlers are attached directly to the menu's event, so the sender is the menu.
            add => _treeMenu.BackgroundTouched += value;
            remove => _treeMenu.BackgroundTouched -= value;
        }
        
        public event EventHandler LastNodeReached;
    }
}

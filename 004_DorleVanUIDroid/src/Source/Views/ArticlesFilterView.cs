/*
 * Hosts a tree menu of article categories and links it to the filter view model. Every constructor
 * builds the menu, and OnLoadView adds it to fill the layout. Once a view model is attached,
 * bindings are set up on the binding scheduler. Node selections in the menu become the view
 * model's SelectedNode stream, the view model's CurrentNode is pushed back into the menu, and
 * reaching the last node raises LastNodeReached. BackgroundTouched is forwarded to the menu's own
 * event.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Categories;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using TreeMenuView.Node;
using ArticlesFilterViewModel = DorleVan.ViewModels.ArticlesFilterViewModel;
using IArticlesFilterViewModel = DorleVan.Contracts.ViewModels.IArticlesFilterViewModel;
using System.Reactive.Disposables;
using System.Reactive;
using TreeMenuView.Android;
using TreeMenuView.Shared.Models;
using TreeMenuView.Android.binding;

namespace DorleVan.UI.Droid.Source.Views
{
    public sealed partial class ArticlesFilterView : FrameLayoutBase<IArticlesFilterViewModel>
    {
        TreeMenuView<ArticleCategory, long> _treeMenu;

        public ArticlesFilterView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            InitTreeMenu();
        }

        public ArticlesFilterView(Context context, bool autoCreateViewModel = true) : base(context, autoCreateViewModel)
        {
            InitTreeMenu();
        }

        public ArticlesFilterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitTreeMenu();
        }

        public ArticlesFilterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitTreeMenu();
        }

        protected override IArticlesFilterViewModel CreateViewModel()
        {
            return new ArticlesFilterViewModel(null, null);
        }

        private void InitTreeMenu()
        {
            var defaultMarginSize = Resources.GetDimensionPixelSize(Resource.Dimension.tree_menu_default_next_level_margin);

            // Each cell request creates a new cell, and the dimension read above is passed to the
            // menu as its default next-level margin.
            _treeMenu = new TreeMenuView<ArticleCategory, long>(Context, (parent, viewType) => new TreeMenuCell<ArticleCategory, long>(Context), defaultMarginSize);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            AddView(_treeMenu, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Inside this one scheduled action, SelectedNode is assigned before the subscriptions
            // below are made.
            Utils.Schedulers.BindingScheduler.Schedule(() =>
            {
                ViewModel.SelectedNode = Observable.FromEventPattern<TreeNode<ArticleCategory, long>>(_treeMenu, nameof(_treeMenu.NodeSelected)).Select(x => x.EventArgs);

                // Every non-null node is announced, even one the next filter drops. The menu is
                // updated on the main scheduler only when it has no current node or holds one
                // whose data differs, so an equal node does not trigger a reload.
                this.WhenAnyValue(x => x.ViewModel.CurrentNode)
                        .WhereNotNull()
                        .Do(AnnounceSelectedNode)
                        .Where(x => _treeMenu.CurrentNode == null || !x.IsDataCompletelyEqual(_treeMenu.CurrentNode)) // has to be called after SelectedNode is defined to avoid push glitches
                        .ObserveOn(Utils.Schedulers.MainScheduler)
                        .SubscribeSafe(SetCurrentNode)
                        .DisposeWith(disposables);

                // WhenAnyValue emits the current value when subscribed, so a view model that is
                // already at its last node raises LastNodeReached right after attach.
                this.WhenAnyValue(x => x.ViewModel.HasReachedLastNode)
                        .ObserveOn(Utils.Schedulers.MainScheduler)
                        .WhereIsTrue()
                        .SubscribeSafe(_ => LastNodeReached?.Invoke(this, EventArgs.Empty))
                        .DisposeWith(disposables);
            });
        }

        void SetCurrentNode(TreeNode<ArticleCategory, long> node)
        {
            // The menu is reloaded after the node is set, so its cells show the new node's level.
            _treeMenu.CurrentNode = node;
            _treeMenu.ReloadData();
        }

        public event EventHandler LastNodeReached;

        public void ReloadData()
        {
            // Does nothing if the menu has not been created.
            _treeMenu?.ReloadData();
        }

        /// <summary>
        /// Handlers are attached directly to the tree menu's event, so they fire on its background
        /// touches and must be removed through this same event.
        /// </summary>
        public event EventHandler BackgroundTouched
        {
            add { _treeMenu.BackgroundTouched += value; }
            remove { _treeMenu.BackgroundTouched -= value; }
        }
    }
}

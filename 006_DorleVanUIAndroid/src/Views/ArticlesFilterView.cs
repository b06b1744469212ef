/*
 * Shows a tree of article categories and binds it to a filter view model built from a category
 * selector. Node taps from the native tree flow into the view model as an observable. The view
 * model's current node flows back into the tree whenever its data differs from what the tree
 * shows. It also raises LastNodeReached when the view model reports the last level.
 * BackgroundTouched is forwarded directly to the tree.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Extensions;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TreeMenuView.Android;
using TreeMenuView.Shared.Models;

namespace DorleVan.UI.Android.Views
{
    public sealed partial class ArticlesFilterView : FrameLayoutBase<IArticlesFilterViewModel>
    {
        /// <summary>
        /// Passed to the view model created in CreateViewModel.
        /// </summary>
        readonly IArticleCategorySelector _categorySelector;
        TreeMenuView<ArticleCategory, long> _treeMenu;

        public ArticlesFilterView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public ArticlesFilterView(Context context, IArticleCategorySelector categorySelector, bool autoCreateViewModel = true) : base(context, autoCreateViewModel)
        {
            _categorySelector = categorySelector;
            InitTreeMenu();
        }

        protected override IArticlesFilterViewModel CreateViewModel()
        {
            return new ArticlesFilterViewModel(_categorySelector);
        }
        
        /// <summary>
        /// The tree menu is built in the constructor, so _treeMenu exists before OnLoadView adds it
        /// and before any bindings use it.
        /// </summary>
        private void InitTreeMenu()
        {
            var itemHeight = Resources.GetDimensionPixelSize(Resource.Dimension.default_listitem_min_height);

            _treeMenu = new TreeMenuView<ArticleCategory, long>(Context, (parent, i) => new TreeMenuCell<ArticleCategory, long>(Context), itemHeight);
        }
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            AddView(_treeMenu, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }
        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // All bindings run on the binding scheduler, and each subscription is tied to the view
            // model's disposables.
            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {
                // Turns the tree's NodeSelected events into an observable of the selected nodes
                // and gives it to the view model.
                ViewModel.SelectedNode = Observable.FromEventPattern<TreeNode<ArticleCategory, long>>(_treeMenu, nameof(TreeMenuView<ArticleCategory, long>.NodeSelected)).Select(x => x.EventArgs);

                // Every non-null current node is announced first. It is then only applied if the
                // tree has no node yet or the data differs, which avoids reloading the tree for
                // the node it already shows.
                this.WhenAnyValue(x => x.ViewModel.CurrentNode)
                    .WhereNotNull()
                    .Do(AnnounceSelectedNode)
                    .Where(x => _treeMenu.CurrentNode is null || !x.IsDataCompletelyEqual(_treeMenu.CurrentNode))
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetCurrentNode)
                    .DisposeWith(disposables);

                // Only true values raise LastNodeReached; false values are dropped.
                this.WhenAnyValue(x => x.ViewModel.HasReachedLastNode)
                    .ObserveOn(Schedulers.MainScheduler)
                    .WhereIsTrue()
                    .SubscribeSafe(_ =>
                    {
                        LastNodeReached?.Invoke(this, EventArgs.Empty);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Assigning the node does not redraw the tree, so ReloadData follows it.
        /// </summary>
        void SetCurrentNode(TreeNode<ArticleCategory, long> node)
        {
            _treeMenu.CurrentNode = node;
            _treeMenu.ReloadData();
        }
        /// <summary>
        /// Handlers attach to the inner tree, so the sender they see is the tree menu and not this
        /// view.
        /// </summary>
        public event EventHandler BackgroundTouched
        {
            add { _treeMenu.BackgroundTouched += value; }
            remove { _treeMenu.BackgroundTouched -= value; }
        }
        public void ReloadData()
        {
            _treeMenu?.ReloadData();
        }
        public event EventHandler LastNodeReached;
    }
}

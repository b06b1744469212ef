/*
 * Exposes the repository's current category node, and a flag that tells whether the node the view
 * selected is a leaf. Each selection from the view is written back to the repository as it passes
 * through.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Categories;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Splat;

using TreeMenuView.Shared.Models;

namespace DorleVan.ViewModels
{
    public sealed class ArticlesFilterViewModel : ViewModelBase, IArticlesFilterViewModel
    {
        private readonly IArticleCategoriesRepository _categoriesRepository;

        [ObservableAsProperty]
        public TreeNode<ArticleCategory, long> CurrentNode { get; }

        [ObservableAsProperty]
        public bool HasReachedLastNode { get; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public IObservable<TreeNode<ArticleCategory, long>> SelectedNode { private get; set; }

        public ArticlesFilterViewModel(IArticleCategoriesRepository categoriesRepository = null,
                                       System.Reactive.Concurrency.IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Falls back to the Splat service locator when no repository is passed.
            _categoriesRepository = categoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>();

            Initialize();
        }

        protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // A root with no children is skipped, so an empty category tree never becomes the
            // current node.
            var currentNode = _categoriesRepository.GetCurrentCategoryNode()
                                                   .Where(x => !x.IsRoot || x.ChildNodes.Any());

            currentNode.ToPropertyEx(this, x => x.CurrentNode, scheduler: null)
                       .DisposeWith(disposables);

            // Each selected node is stored in the repository as a side effect, and the returned
            // disposable lives until the OnStart disposables are disposed.
            var indicatorObservable = this.WhenAnyObservable(x => x.SelectedNode)
                                          .Do(x => _categoriesRepository.SetCurrentCategoryNode(x)
                                                                        .DisposeWith(disposables))
                                          .Select(x => !x.ChildNodes.Any());

            indicatorObservable.ToPropertyEx(this, x => x.HasReachedLastNode)
                               .DisposeWith(disposables);
        }
    }
}

/*
 * Keeps a category filter in sync with a category repository. The repository's current category
 * node is published as CurrentNode on the main scheduler. Each node that arrives through the
 * SelectedNode observable is written back to the repository and turned into HasReachedLastNode.
 * Both subscriptions are made in OnStart and released with the disposables it receives.
 */
namespace DorleVan.ViewModels
{
    using System;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Contracts.Repositories;
    using Contracts.ViewModels;
    using Models.Categories;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Splat;
    using TreeMenuView.Shared.Models;

    public sealed class KioskFilesFilterViewModel : ViewModelBase, IKioskFilesFilterViewModel
    {
        #region Fields

        private readonly IKioskFileCategoriesRepository _categoriesRepository;

        private readonly IScheduler _mainScheduler;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// </summary>
        /// <param name="categoriesRepository"></param>
        /// <param name="mainScheduler"></param>
        /// <param name="bindingScheduler"></param>
        public KioskFilesFilterViewModel(IKioskFileCategoriesRepository categoriesRepository = default,
            IScheduler mainScheduler = default, IScheduler bindingScheduler = default) : base(bindingScheduler)
        {
            _categoriesRepository = categoriesRepository;
            _mainScheduler = mainScheduler;

            Initialize();
        }

        #endregion

        #region Methods

        protected override void OnStart(CompositeDisposable disposables)
        {
            // A root node with no children is filtered out, so it never replaces the previous
            // CurrentNode. A root with children, and any non-root node, passes through.
            _categoriesRepository.GetCurrentCategoryNode()
                                .Where(x => !x.IsRoot || x.ChildNodes.Any())
                                .ObserveOn(_mainScheduler)
                                .ToPropertyEx(this, x => x.CurrentNode)
                                .DisposeWith(disposables);

            // WhenAnyObservable switches to whichever observable SelectedNode is currently set to,
            // so nodes from a replaced observable stop flowing. The disposable returned by each
            // SetCurrentCategoryNode call stays in disposables until they are disposed. A selected
            // node with no children, such as a leaf, sets HasReachedLastNode to true.
            this
                .WhenAnyObservable(x => x.SelectedNode)
                .Do(x => _categoriesRepository.SetCurrentCategoryNode(x).DisposeWith(disposables))
                .Select(x => !x.ChildNodes.Any())
                .ToPropertyEx(this, x => x.HasReachedLastNode)
                .DisposeWith(disposables);
        }

        #endregion

        #region Public Properties

        public TreeNode<KioskFileCategory, long> CurrentNode { [ObservableAsProperty] get; }

        public bool HasReachedLastNode { [ObservableAsProperty] get; }

        /// <summary>
        /// The setter raises a change notification, which lets WhenAnyObservable in OnStart pick up
        /// each newly assigned observable.
        /// </summary>
        [Reactive]
        public IObservable<TreeNode<KioskFileCategory, long>> SelectedNode { private get; set; }

        #endregion
    }
}

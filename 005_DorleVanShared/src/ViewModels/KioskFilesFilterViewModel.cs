/*
 * Connects the filter view to a kiosk file category selector. The selector's current category node
 * is shown as CurrentNode, and each node the view selects is written back to the selector.
 * HasReachedLastNode tells the view whether the most recently selected node has no children.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.Scheduler;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels;

public sealed class KioskFilesFilterViewModel : ViewModelBase, IKioskFilesFilterViewModel {
    private readonly IKioskFileCategorySelector _categorySelector;
    private readonly IScheduler _mainScheduler;

    public KioskFilesFilterViewModel(
        IKioskFileCategorySelector categoriesSelector,
        IScheduler? mainScheduler = null,
        IScheduler? bindingScheduler = null) : base(bindingScheduler) {
        _categorySelector = categoriesSelector;
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

        Initialize();
    }

    [Reactive]
    public IObservable<TreeNode<KioskFileCategory, long>> SelectedNode { private get; set; } = null!;

    [ObservableAsProperty]
    public TreeNode<KioskFileCategory, long> CurrentNode { get; }

    [ObservableAsProperty]
    public bool HasReachedLastNode { get; }

    protected override void OnStart(CompositeDisposable disposables) {
        // A root node without children is filtered out, so an empty tree never becomes
        // CurrentNode. Nodes are delivered on the main scheduler.
        _categorySelector.GetCurrentCategoryNode()
            .Where(x => !x.IsRoot || x.ChildNodes.Any())
            .ObserveOn(_mainScheduler)
            .ToPropertyEx(this, x => x.CurrentNode)
            .DisposeWith(disposables);

        // SelectedNode is an observable supplied by the view; WhenAnyObservable follows the latest
        // one assigned.
        this.WhenAnyObservable(x => x.SelectedNode)
            .Do(x => _categorySelector.SetCurrentCategoryNode(x).DisposeWith(disposables))
            .Select(x => !x.ChildNodes.Any())
            .ToPropertyEx(this, x => x.HasReachedLastNode)
            .DisposeWith(disposables);
    }
}

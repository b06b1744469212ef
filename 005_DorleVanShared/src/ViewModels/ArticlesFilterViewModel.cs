using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Categories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels;

/// <summary>
/// Lets the user walk down the category tree and sets the chosen node as the current category.
/// </summary>
public sealed class ArticlesFilterViewModel : ViewModelBase, IArticlesFilterViewModel
{
    private readonly IArticleCategorySelector _categorySelector;

    /// <summary>
    /// Creates a new instance of the <see cref="ArticlesFilterViewModel"/> class.
    /// </summary>
    /// <param name="categorySelector">The category selector to get and set the current article category.</param>
    /// <param name="bindingScheduler">The (optional) scheduler to use for binding on the UI thread.</param>
    public ArticlesFilterViewModel(
        IArticleCategorySelector categorySelector,
        IScheduler? bindingScheduler = default)
        : base(bindingScheduler)
    {
        _categorySelector = categorySelector;

        Initialize();
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        /* Skip node tree items without child nodes since they're equivalent to the selected predecessor node. */
        _categorySelector.GetCurrentCategoryNode()
            .Where(x => !x.IsRoot || x.ChildNodes.Any())
            .ToPropertyEx(this, x => x.CurrentNode)
            .DisposeWith(disposables);

        /* Handle node changes: Set the new category and check if we can continue to child nodes. */
        this.WhenAnyObservable(x => x.SelectedNode)
            .Do(x => _categorySelector.SetCurrentCategoryNode(x).DisposeWith(disposables))
            .Select(x => !x.ChildNodes.Any())
            .ToPropertyEx(this, x => x.HasReachedLastNode)
            .DisposeWith(disposables);
    }

    [ObservableAsProperty] public TreeNode<ArticleCategory, long>? CurrentNode { get; }
    [ObservableAsProperty] public bool HasReachedLastNode { get; }

    [Reactive] public IObservable<TreeNode<ArticleCategory, long>>? SelectedNode { private get; set; }
}

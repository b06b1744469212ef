/*
 * Holds the state for filtering by a tree of cover categories: a current node, a stream of
 * selected nodes, and a flag that is true whenever the latest selected node has no children.
 */
using DorleVan.Shared.Models.Categories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.ViewModels;

using CoverNode = TreeNode<CoverCategory, long>;

public sealed class CoversFilterViewModel : ViewModelBase, ICoversFilterViewModel
{   
	public CoversFilterViewModel(IScheduler? bindingScheduler = null) : base(bindingScheduler)
	{
		Initialize();
	}

	[Reactive]
    public CoverNode CurrentNode { get; set; }
	
	[Reactive]
    public IObservable<CoverNode> SelectedNode { get; set; }

	[ObservableAsProperty]	
	public bool HasReachedLastNode { get; }

	protected override void OnStart(CompositeDisposable disposables)
	{
        // WhenAnyObservable follows whichever stream SelectedNode currently holds and drops the
        // old one when the property is replaced.
        this.WhenAnyObservable(x => x.SelectedNode)
            .Select(x => !x.ChildNodes.Any())
            .ToPropertyEx(this, x => x.HasReachedLastNode)            
            .DisposeWith(disposables);        
	}
}

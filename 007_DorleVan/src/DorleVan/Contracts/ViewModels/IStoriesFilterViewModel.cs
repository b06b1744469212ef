/*
 * Contract for moving through a tree of story sections: the view sets the selected node stream,
 * and CurrentNode and HasReachedLastNode report where the filter stands.
 */
using System;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IStoriesFilterViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        TreeMenuView.Shared.Models.TreeNode<Models.Stories.StorySection, string> CurrentNode { get; }
        bool HasReachedLastNode { get; }

        IObservable<TreeMenuView.Shared.Models.TreeNode<Models.Stories.StorySection, string>> SelectedNode { set; }
    }
}

/*
 * Links a story-section tree filter to the stories repository: the repository's current node feeds
 * CurrentNode, and nodes from the observable assigned to SelectedNode are written back to it.
 * OnStart wires both streams and ties their subscriptions to the disposables it receives.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Shared.ViewModels;
using DorleVan.Models.Stories;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Maui.ApplicationModel;
using TreeMenuView.Shared.Models;

namespace DorleVan.ViewModels
{
    public sealed class StoriesFilterViewModel : ViewModelBase, IStoriesFilterViewModel
    {
        readonly IStoriesRepository _storiesRepository;

        public StoriesFilterViewModel(IStoriesRepository storiesRepository = null, IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            // Without an injected repository, the one registered with the Splat service locator is
            // used.
            _storiesRepository = storiesRepository ?? Splat.Locator.Current.GetService<IStoriesRepository>();
            Initialize();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            // A root node with no children is dropped, so CurrentNode keeps its previous value
            // instead of showing an empty tree.
            var selectedNode = _storiesRepository.GetCurrentSectionNode()
                                                 .Where(x => !x.IsRoot || x.ChildNodes.Any());

            selectedNode.ToPropertyEx(this, x => x.CurrentNode)
                        .DisposeWith(disposables);

            // Follows whichever observable SelectedNode currently holds; each emitted node becomes
            // the repository's current section, and a node without children sets
            // HasReachedLastNode.
            var selectingNode = this.WhenAnyObservable(x => x.SelectedNode)
                                    .Do(x => _storiesRepository.SetCurrentSectionNode(x)
                                                               .DisposeWith(disposables))
                                    .Select(x => !x.ChildNodes.Any());

            selectingNode.ToPropertyEx(this, x => x.HasReachedLastNode)
                         .DisposeWith(disposables);
        }

        [ObservableAsProperty]
        public TreeNode<StorySection, string> CurrentNode { get; }

        [ObservableAsProperty]
        public bool HasReachedLastNode { get; }

        [Reactive]
        public IObservable<TreeNode<StorySection, string>> SelectedNode { private get; set; }
    }
}

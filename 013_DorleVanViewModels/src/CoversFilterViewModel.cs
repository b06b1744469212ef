/*
 * Holds cover-category tree navigation state: a current node, a settable stream of selected nodes,
 * and a read-only flag derived from that stream telling whether the latest selected node is a
 * leaf.
 */
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Categories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using TreeMenuView.Shared.Models;

namespace DorleVan.ViewModels
{
    public sealed class CoversFilterViewModel : ViewModelBase, ICoversFilterViewModel
    {
        public CoversFilterViewModel(IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            this.Initialize();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            // Reassigning SelectedNode switches the subscription to the new stream; a node with no
            // child nodes yields true.
            this.WhenAnyObservable(x => x.SelectedNode).Select(x => !x.ChildNodes.Any()).ToPropertyEx(this, x => x.HasReachedLastNode).DisposeWith(disposables);
        }

        [Reactive]
        public TreeNode<CoverCategory, long> CurrentNode { get; set; }

        [Reactive]
        public IObservable<TreeNode<CoverCategory, long>> SelectedNode { get; set; }

        /// <summary>
        /// Reads false until the first selected node arrives.
        /// </summary>
        [ObservableAsProperty]
        public bool HasReachedLastNode { get; }
    }
}

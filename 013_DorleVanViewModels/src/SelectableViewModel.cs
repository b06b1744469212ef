/*
 * A selectable cell view model whose SelectionMode mirrors the selection mode service, and which
 * clears IsSelected whenever that mode becomes None. Its subscriptions are set up on the cell
 * scheduler rather than in the constructor.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Selection;
using DorleVan.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Contracts.ViewModels;
#pragma warning disable CS0618

namespace DorleVan.ViewModels
{
    public class SelectableViewModel : ViewModelBaseWithoutActivation, ISelectableViewModel
    {
        private readonly ISelectionModeService _selectionModeService;

        public SelectableViewModel(
            ISelectionModeService selectionModeService = null,
            IScheduler            cellScheduler        = null
        )
        {
            IsSelectable = true;

            _selectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();

            cellScheduler = cellScheduler ?? Locator.Current.GetService<ISchedulerService>().CellScheduler;

            // Initialize, and with it OnStart, runs later on the cell scheduler, so SelectionMode
            // keeps its default value until that scheduled work executes.
            Scheduler.Schedule(cellScheduler, Initialize);
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitSelectionModeProperty(disposables);

            InitIsSelectedProperty(disposables);
        }

        private void InitSelectionModeProperty(CompositeDisposable disposables)
        {
            _selectionModeService
                .WhenAnyValue(x => x.CurrentMode)
                .ToPropertyEx(this, x => x.SelectionMode)
                .DisposeWith(disposables);
        }

        private void InitIsSelectedProperty(CompositeDisposable disposables)
        {
            // Only a change into None is acted on. Switching between other modes leaves IsSelected
            // as it was.
            this.WhenAnyValue(x => x.SelectionMode)
                .Where(x => x == SelectionMode.None)
                .SubscribeSafe(_ => IsSelected = false)
                .DisposeWith(disposables);
        }

        [Reactive]
        public bool IsSelectable { get; set; }

        [Reactive]
        public bool IsSelected { get; set; }

        public SelectionMode SelectionMode { [ObservableAsProperty] get; }

        /// <summary>
        /// A plain auto-property with no change notification, unlike the [Reactive] properties
        /// above.
        /// </summary>
        public bool HasMultipleActions { get; set; }
    }
}

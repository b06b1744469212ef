/*
 * Delegate that creates a selectable view model from a selection-mode service and an Rx
 * IScheduler.
 */
using System.Reactive.Concurrency;
using DorleVan.Contracts.Services.Selection;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate ISelectableViewModel SelectableViewModelFactory(ISelectionModeService selectionModeService, IScheduler scheduler);
}

/*
 * Builds a selectable view model from a selection mode service and an Rx IScheduler.
 */
using DorleVan.Shared.Services.Selection;
using System.Reactive.Concurrency;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate ISelectableViewModel SelectableViewModelFactory(ISelectionModeService selectionModeService, IScheduler scheduler);
}

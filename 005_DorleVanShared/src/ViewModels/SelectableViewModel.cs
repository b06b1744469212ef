/*
 * Tracks whether an item is selected and mirrors the app-wide selection mode. It clears the
 * selection whenever that mode becomes None. Initialize is handed to a cell scheduler instead of
 * being called directly, so when the properties are wired depends on that scheduler.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Selection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public class SelectableViewModel : ViewModelBaseWithoutActivation, ISelectableViewModel
{
    private readonly ISelectionModeService _selectionModeService;

    public SelectableViewModel(
        ISelectionModeService? selectionModeService = null,
        IScheduler? cellScheduler = null)
    {
        // Items start out selectable.
        IsSelectable = true;

        _selectionModeService = selectionModeService ?? Locator.Current.GetService<ISelectionModeService>();
        // When no scheduler is passed in, the cell scheduler comes from the scheduler service.
        cellScheduler = cellScheduler ?? Locator.Current.GetService<ISchedulerService>().CellScheduler;

        cellScheduler.Schedule(Initialize);
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitSelectionModeProperty(disposables);
        InitIsSelectedProperty(disposables);
    }

    private void InitSelectionModeProperty(CompositeDisposable disposables)
    {
        _selectionModeService.WhenAnyValue(x => x.CurrentMode)
            .ToPropertyEx(this, x => x.SelectionMode!)
            .DisposeWith(disposables);
    }

    private void InitIsSelectedProperty(CompositeDisposable disposables)
    {
        // Only the None mode clears IsSelected, and other modes leave it as it is. WhenAnyValue
        // also emits the current mode on subscribe, so IsSelected is cleared at once if the mode
        // is already None.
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
    /// This is a plain property, so changing it raises no change notification.
    /// </summary>
    public bool HasMultipleActions { get; set; }
}

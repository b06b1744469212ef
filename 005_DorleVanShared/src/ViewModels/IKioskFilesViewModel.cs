/*
 * Defines the view-model contract for the kiosk files tab. The view reads paging and visibility
 * flags, the item view models and the current category, and it runs the fetch commands.
 */
using DorleVan.Shared.Models.Categories;
using ReactiveUI;
using Splat;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IKioskFilesViewModel : IReactiveObject, IEnableLogger, IMainTabViewModel
{
    public bool HasNextKioskFilesPage { get; }

    public bool ShowsProgressIndicator { get; }

    public bool ShowsFilterFlapView { get; }

    public bool ShowsNoKioskFilesAvailableText { get; }

    public IList<IKioskFileItemViewModel> KioskFileItemViewModels { get; }

    public KioskFileCategory? CurrentCategory { get; }

    /// <summary>
    /// This command is nullable, unlike FetchNextKioskFilesPageCommand, so callers must check for
    /// null before executing it.
    /// </summary>
    public ReactiveCommand<Unit, Unit>? FetchKioskFilesPageOfCurrentCategoryCommand { get; }

    public ReactiveCommand<Unit, Unit> FetchNextKioskFilesPageCommand { get; }

    public ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; }
}

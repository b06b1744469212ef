/*
 * Main tab contract listing kiosk file item view models for the current category, with progress
 * and filter-flap flags and commands fetching a page of that category, the next page and TORDENIA
 * data.
 */
using DorleVan.Models.Categories;

using ReactiveUI;

using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Contracts.ViewModels
{
    public interface IKioskFilesViewModel : IReactiveObject, IMainTabViewModel
    {
        bool ShowsProgressIndicator { get; }
        bool ShowsFilterFlapView { get; }

        IList<IKioskFileItemViewModel> KioskFileItemViewModels { get; }
        KioskFileCategory CurrentCategory { get; }

        ReactiveCommand<Unit, Unit> FetchKioskFilesPageOfCurrentCategoryCommand { get; }
        ReactiveCommand<Unit, Unit> FetchNextKioskFilesPageCommand { get; }
        ReactiveCommandBase<Unit, Unit> FetchTORDENIADataCommand { get; }
    }
}

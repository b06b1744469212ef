/*
 * Wraps one cover with its index, a selectable view model, an observable presentation model, and
 * commands to cancel its download or delete its edition folder.
 */
using System;
using System.Reactive;

using DorleVan.Contracts.Services.Selection;
using DorleVan.Models;
using DorleVan.Models.Covers;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ICoverViewModel : IReactiveObject, IDisposable
    {
        Cover Cover { get; }

        int Index { get; }


        ISelectableViewModel SelectableViewModel { get; }


        IObservable<CoverPresentationModel> PresentationModel { get; }


        ReactiveCommandBase<Unit, Unit> CancelDownload { get; }

        ReactiveCommandBase<Unit, Unit> DeleteEditionFolder { get; }
    }
}

/*
 * Defines the contract for one cover tile, which holds the cover, its position, selection state, a
 * presentation stream, and commands to cancel a download or delete the edition folder.
 */
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface ICoverViewModel: IReactiveObject, IEnableLogger, IDisposable
{
    public Cover Cover { get; }

    public int Index { get; }

    public ISelectableViewModel SelectableViewModel { get; }

    /// <summary>
    /// This is an observable rather than a snapshot, so the view subscribes to receive each
    /// presentation update.
    /// </summary>
    public IObservable<CoverPresentationModel> PresentationModel { get; }

    public ReactiveCommandBase<Unit, Unit> CancelDownload { get; }

    public ReactiveCommandBase<Unit, Unit> DeleteEditionFolder { get; }
}

/*
 * Declares a disposable download of one edition, built by a factory delegate from DownloadArgs. It
 * exposes state and downloaded files as observables, progress as a float, and start, cancel and
 * set-pending operations.
 */
using System;
using System.Reactive;
using DorleVan.Shared.Models.Download;

namespace DorleVan.Shared.Services.Download
{
    public delegate IDownloadEditionOperation DownloadEditionOperationFactory(DownloadArgs downloadArgs);
    public interface IDownloadEditionOperation : IDisposable
    {
        long EditionId { get; }

        IObservable<DownloadState> State { get; }

        IObservable<IDownloadableFile> DownloadedFiles { get; }

        float Progress { get; }

        IObservable<Unit> DownloadEdition();

        IObservable<Unit> Cancel();

        void SetStateToPending();
    }
}

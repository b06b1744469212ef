/*
 * Models one edition's download as a disposable operation with an observable state, a stream of
 * finished files and a progress value read synchronously.
 */
using System;
using System.Reactive;

using DorleVan.Models.Download;

namespace DorleVan.Contracts.Services.Download
{
    public interface IDownloadEditionOperation : IDisposable
    {
        long EditionId { get; }


        IObservable<DownloadState> State { get; }

        IObservable<IDownloadableFile> DownloadedFiles { get; }


        float Progress { get; }


        IObservable<Unit> DownloadEdition();

        IObservable<Unit> Cancel();


        /// <summary>
        /// A plain synchronous call, unlike the observable DownloadEdition and Cancel.
        /// </summary>
        void SetStateToPending();
    }
}

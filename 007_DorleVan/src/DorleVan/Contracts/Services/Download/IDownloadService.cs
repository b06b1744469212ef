/*
 * Declares the download coordinator. An edition download is started by a void call from
 * DownloadArgs, then observed by edition id through state, file and progress streams. Page
 * downloads instead return their files directly.
 */
using System;
using System.Reactive;

using DorleVan.Models.Download;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.Services.Download
{
    public interface IDownloadService : IDisposable
    {
        /// <summary>
        /// Emits a long edition id for each started download.
        /// </summary>
        IObservable<long> StartedDownload { get; }


        void StartEditionDownload(DownloadArgs downloadArgs);

        IObservable<Unit> CancelEditionDownload(long editionId);

        IObservable<Unit> CancelDownloads();


        IObservable<IDownloadableFile> StartPagesDownload(IPage[] pages, bool byUser = false);


        IObservable<DownloadState> GetDownloadState(long editionId);

        IObservable<IDownloadableFile> GetDownloadedFiles(long editionId);

        IObservable<float> GetDownloadProgress(long editionId);


        IObservable<bool> IsFileDownloadFinished(IDownloadableFile file);
    }
}

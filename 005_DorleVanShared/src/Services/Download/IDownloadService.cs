/*
 * Edition-level download facade keyed by edition id. Starting from DownloadArgs returns void,
 * while cancelling, state, files, progress and errors are all observables.
 */
using System;
using System.Reactive;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.Shared.Services.Download
{
    public interface IDownloadService : IDisposable
    {
        void StartEditionDownload(DownloadArgs downloadArgs);

        IObservable<Unit> CancelEditionDownload(long editionId);

        IObservable<Unit> CancelDownloads();

        /// <summary>
        /// Pages are passed as an array and downloaded in one call, with byUser defaulting to
        /// false; the result streams IDownloadableFile items.
        /// </summary>
        IObservable<IDownloadableFile> StartPagesDownload(IPage[] pages, bool byUser = false);

        IObservable<DownloadState> GetDownloadState(long editionId);

        IObservable<IDownloadableFile> GetDownloadedFiles(long editionId);

        IObservable<float> GetDownloadProgress(long editionId);

        IObservable<bool> IsFileDownloadFinished(IDownloadableFile file);

        IObservable<Exception> GetErrors(long editionId);

        IObservable<long> StartedDownload { get; }
    }
}

/*
 * Declares single-file downloads as observables. byUser marks user-triggered downloads, which the
 * two query methods report per file or per edition. An optional subject lets the caller cancel.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

using DorleVan.Models.Download;

namespace DorleVan.Contracts.Services.Download
{
    public interface IDownloadFileService : IDisposable
    {
        IObservable<IDownloadableFile> DownloadFile(
            IDownloadableFile file,
            bool byUser = false,
            ISubject<Unit> cancelSubject = null);

        IObservable<bool> IsDownloadByUserInProgress(IDownloadableFile file);

        IObservable<bool> IsAnyDownloadByUserInProgress(long editionId);
    }
}

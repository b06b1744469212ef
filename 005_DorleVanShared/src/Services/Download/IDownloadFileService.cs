/*
 * Downloads one file as an observable that yields the file. A download can be flagged as
 * user-started and cancelled through a Unit subject, and user-started downloads can be queried per
 * file or per edition.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Download;

namespace DorleVan.Shared.Services.Download
{
    public interface IDownloadFileService : IDisposable
    {
        IObservable<IDownloadableFile> DownloadFile(IDownloadableFile file, bool byUser = false, ISubject<Unit>? cancelSubject = null);

        IObservable<bool> IsDownloadByUserInProgress(IDownloadableFile file);

        IObservable<bool> IsAnyDownloadByUserInProgress(long editionId);
    }
}

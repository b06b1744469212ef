/*
 * Declares one file download as an observable, cancellable through an optional subject that
 * defaults to null.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

using DorleVan.Models.Download;

namespace DorleVan.Contracts.Services.Download
{
    public interface IDownloadOperation
    {
        IObservable<IDownloadableFile> DownloadFile(
            IDownloadableFile downloadableFile,
            ISubject<Unit> cancelSubject = null);
    }
}

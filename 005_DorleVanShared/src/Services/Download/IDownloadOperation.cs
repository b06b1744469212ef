/*
 * Contract for a single-file download, made by a parameterless factory delegate; an optional Unit
 * subject is passed in as the cancel signal.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Download;

namespace DorleVan.Shared.Services.Download
{
    public delegate IDownloadOperation DownloadOperationFactory();
    public interface IDownloadOperation
    {
        IObservable<IDownloadableFile> DownloadFile(IDownloadableFile downloadableFile, ISubject<Unit>? cancelSubject = null);
    }
}

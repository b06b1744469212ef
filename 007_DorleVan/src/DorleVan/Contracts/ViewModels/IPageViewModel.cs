/*
 * Contract for one reader page entry that may hold more than one page path (see IsSinglePage),
 * with thumbnails, hotzones and download state. DownloadPages returns a stream of downloadable
 * files, and DownloadedPages is a separate stream of the same type.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Signals;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IPageViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        IList<string> PagePaths { get; }
        IList<string> PageThumbnailPaths { get; }
        IHotzonesViewModel HotzonesViewModel { get; }

        bool ShowProgressIndicator { get; }
        bool ShowDownloadButton { get; }
        bool ShowNoNetworkLabel { get; }
        bool UseDarkText { get; }
        bool IsSinglePage { get; }

        IObservable<IDownloadableFile> DownloadedPages { get; }
        IObservable<MediaWidgetSignal> ToggleMediaWidgetSignals { get; }

        /// <summary>
        /// Set-only: the view supplies zoomed-region changes as a stream.
        /// </summary>
        IObservable<ZoomedPageRegion> ZoomedPageRegionChanges { set; }

        /// <summary>
        /// byUser defaults to false, so a call that leaves it out makes a request not marked as
        /// from the user.
        /// </summary>
        IObservable<IDownloadableFile> DownloadPages(bool byUser = false);
        /// <summary>
        /// Matches by page id, so one entry can answer for any page it holds.
        /// </summary>
        bool ContainsPage(long pageId);
    }
}

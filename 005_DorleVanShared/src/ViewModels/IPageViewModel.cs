/*
 * Defines the contract for one reader page view model. It takes zoom region changes, and it
 * exposes page and thumbnail paths, hotzones, display flags, a stream of downloaded pages and
 * media widget toggles. It also offers a way to start downloads, a page ID lookup and a failure
 * dialog.
 */
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Signals;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorleVan.Shared.ViewModels;

public interface IPageViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    /// <summary>
    /// Set-only: the view pushes the zoomed region as it changes.
    /// </summary>
    public IObservable<ZoomedPageRegion> ZoomedPageRegionChanges { set; }

    public IList<string> PagePaths { get; }

    public IList<string> PageThumbnailPaths { get; }

    public IHotzonesViewModel HotzonesViewModel { get; }

    public bool ShowProgressIndicator { get; }

    public bool ShowDownloadButton { get; }

    public bool ShowNoNetworkLabel { get; }

    public bool UseDarkText { get; }

    public bool IsSinglePage { get; }

    public IObservable<IDownloadableFile> DownloadedPages { get; }

    public IObservable<MediaWidgetSignal> ToggleMediaWidgetSignals { get; }

    /// <summary>
    /// byUser defaults to false, so callers pass true for a user-started download. Results arrive
    /// as a stream of files.
    /// </summary>
    public IObservable<IDownloadableFile> DownloadPages(bool byUser = false);

    /// <summary>
    /// Lets a caller find out by page ID whether this view model holds a given page.
    /// </summary>
    public bool ContainsPage(long pageId);

    public Task ShowPageLoadFailedDialogAsync();
}

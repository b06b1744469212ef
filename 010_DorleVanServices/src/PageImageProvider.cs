/*
 * Builds an observable page image that shows a thumbnail first and then the full page image, which
 * takes over once it is ready. Each source runs the same way: it waits for a download notice of
 * its file type from the view model, takes the view model's paths, keeps them only once the file
 * service reports that they exist, and calls a caller-supplied function to build the image. The
 * static GetPageImage then joins the two streams. The file and scheduler services are taken from
 * Splat's Locator when the provider is created.
 */
using System;
using System.Collections.Generic;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Download;
using DorleVan.Utility;
using DorleVan.Utility.Rx;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Interfaces;
using System.Reactive.Linq;
using DorleVan.Models;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Services
{
    public class PageImageProvider
    {
        private readonly IFileService _fileService;
        private readonly ISchedulerService _schedulerService;

        public PageImageProvider()
        {
            _fileService = Locator.Current.GetService<IFileService>();
            _schedulerService = Locator.Current.GetService<ISchedulerService>();
        }

        /// <summary>
        /// Builds both images straight from the paths, using the same delay-and-retry pattern for
        /// each.
        /// </summary>
        public IObservable<TImageData> GetPageImage<TImageData>(
            IPageViewModel viewModel,
            Func<IList<string>, TImageData> getThumbnailImageFunc,
            Func<IList<string>, TImageData> getPageImageFunc)
        {
            return GetPageImage(
                GetThumbnailImage(viewModel, getThumbnailImageFunc),
                GetEntirePageImage(viewModel, getPageImageFunc));
        }

        /// <summary>
        /// StartWith checks the paths as soon as someone subscribes, so pages that are already
        /// downloaded show at once instead of waiting for a new notice. Defer makes each retry call
        /// getThumbnailImageFunc again; a plain Return would build the value once and replay it.
        /// FirstAsync ends the stream after the first image.
        /// </summary>
        IObservable<TImageData> GetThumbnailImage<TImageData>(IPageViewModel viewModel, Func<IList<string>, TImageData> getThumbnailImageFunc) =>
            viewModel.DownloadedPages
                .Where(x => x.FileType == typeof(PageThumbnail))
                .ToSignal()
                .StartWith(Unit.Default)
                .Select(_ => viewModel.PageThumbnailPaths)
                .Where(async x => await _fileService.AreExistingFilesAsync(x))
                .SelectMany(x => Observable.Defer(() => Observable.Return(getThumbnailImageFunc(x))).RetryAfterDelay(TimeSpan.FromMilliseconds(500), RetryCount.Four, _schedulerService.TaskPoolScheduler, typeof(ObjectDisposedException)))
                .FirstAsync();

        IObservable<TImageData> GetEntirePageImage<TImageData>(IPageViewModel viewModel, Func<IList<string>, TImageData> getPageImageFunc)
        {
            // The file check runs on the calling context, and the costly page render runs on the
            // PDF scheduler with a longer 1000 ms retry delay.
            var entireImage = GetMergedEntirePagePaths(viewModel)
                .ObserveOn(_schedulerService.PdfScheduler) // to not block, use schedulerservice
                .SelectMany(x => Observable.Defer(() => Observable.Return(getPageImageFunc(x))).RetryAfterDelay(TimeSpan.FromMilliseconds(1000), RetryCount.Four, _schedulerService.PdfScheduler, typeof(ObjectDisposedException)))
                .FirstAsync();
            return entireImage;
        }

        /// <summary>
        /// Shared by both full-page builders; it emits the page paths once, the first time all of
        /// them pass the existence check.
        /// </summary>
        IObservable<IList<string>> GetMergedEntirePagePaths(IPageViewModel viewModel) =>
            viewModel.DownloadedPages
                .Where(x => x.FileType == typeof(Page))
                .ToSignal()
                .StartWith(Unit.Default)
                .Select(_ => viewModel.PagePaths)
                .Where(async x => await _fileService.AreExistingFilesAsync(x))
                .FirstAsync();

        /// <summary>
        /// This overload splits the work in two: draw arguments are built from the paths first,
        /// then rendered into the image.
        /// </summary>
        public IObservable<TImageData> GetPageImage<TImageData, TDrawArgs>(IPageViewModel viewModel, Func<IList<string>, TDrawArgs> getDrawArgsFunc, Func<IList<string>, TImageData> getThumbnailImageFunc, Func<TDrawArgs, TImageData> getPageImageFunc) 
            => GetPageImage(GetThumbnailImage(viewModel, getThumbnailImageFunc), GetEntirePageImage(viewModel, getDrawArgsFunc, getPageImageFunc));
        
        /// <summary>
        /// Publish shares one run of the full-page source between TakeUntil and Merge. When the
        /// full image arrives, the thumbnail stream ends and that image is sent on.
        /// CatchAndLogException keeps a thumbnail failure from ending the merged result, and null
        /// images are dropped.
        /// </summary>
        static IObservable<TImageData> GetPageImage<TImageData>(IObservable<TImageData> thumbnail, IObservable<TImageData> entire)
        {
            var entirePublished = entire.Publish();
            var perma = entirePublished.PermaRef();

            return thumbnail
                .CatchAndLogException()
                .TakeUntil(perma)
                .Merge(perma)
                .Where(imageData => imageData != null);
        }

        /// <summary>
        /// Publish().AutoConnect() starts the render for the first subscriber, and any later
        /// subscriber shares that same single result. The draw arguments are built on the main
        /// scheduler, then drawing moves to the PDF scheduler.
        /// </summary>
        IObservable<TImageData> GetEntirePageImage<TImageData, TDrawArgs>(IPageViewModel viewModel, Func<IList<string>, TDrawArgs> getDrawArgsFunc, Func<TDrawArgs, TImageData> getEntireImageFunc) =>
            GetMergedEntirePagePaths(viewModel)
                .ObserveOn(_schedulerService.MainScheduler) // needs to be done on the ui thread because of thread issues with Xamarin.Forms ImageSources
                .Select(getDrawArgsFunc)
                .ObserveOn(_schedulerService.PdfScheduler)
                .SelectMany(x => Observable.Defer(() => Observable.Return(getEntireImageFunc(x))).RetryAfterDelay(TimeSpan.FromMilliseconds(1000), RetryCount.Four, _schedulerService.PdfScheduler, typeof(ObjectDisposedException)))
                .FirstAsync()
                .Publish()
                .AutoConnect();
    }
}

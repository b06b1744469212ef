/*
 * Produces a page image as an observable that first yields a quick thumbnail and then the full
 * page, each built by a caller-supplied function from a list of file paths. Each public overload
 * pairs a thumbnail pipeline with a full-page pipeline and hands both to the private static
 * GetPageImage, which merges them. Each pipeline checks its paths again whenever the view model
 * reports a matching downloaded file, and builds at most one image. A failed build is retried
 * after a delay. The thumbnail is dropped once the full page arrives, and null images are filtered
 * out.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.ViewModels;
using Splat;

namespace DorleVan.Shared.Services
{
    public class PageImageProvider
    {
        private readonly IFileService _fileService;
        private readonly ISchedulerService _schedulerService;

        /// <summary>
        /// Both services are resolved from the Splat locator at construction, so they must be
        /// registered before an instance is created.
        /// </summary>
        public PageImageProvider()
        {
            _fileService = Locator.Current.GetService<IFileService>();
            _schedulerService = Locator.Current.GetService<ISchedulerService>();
        }

        public IObservable<TImageData> GetPageImage<TImageData>(IPageViewModel viewModel, Func<IList<string>, TImageData> getThumbnailImageFunc, Func<IList<string>, TImageData> getPageImageFunc)
        {
            return GetPageImage(
                GetThumbnailImage(viewModel, getThumbnailImageFunc),
                GetEntirePageImage(viewModel, getPageImageFunc)
            );
        }

        private IObservable<TImageData> GetThumbnailImage<TImageData>(IPageViewModel viewModel, Func<IList<string>, TImageData> getThumbnailImageFunc)
        {
            // StartWith runs the path check once straight away, so a thumbnail that is already
            // downloaded is used without waiting for a new download signal. Each later
            // PageThumbnail download triggers another check, and FirstAsync ends the sequence
            // after the first built image.
            return viewModel.DownloadedPages
                .Where(x => x.FileType == typeof(Models.Editions.Pages.PageThumbnail))
                .ToSignal()
                .StartWith(Unit.Default)
                .Select(_ => viewModel.PageThumbnailPaths)
                .Where(async x => await _fileService.AreExistingFilesAsync(x))
                .SelectMany(
                    x => Observable
                        .Defer(() => Observable.Return(getThumbnailImageFunc(x)))
                        .RetryAfterDelay(TimeSpan.FromMilliseconds(500), 4, _schedulerService.TaskPoolScheduler, delayOnExceptionTypes: typeof(ObjectDisposedException))
                )
                .FirstAsync();
        }

        private IObservable<TImageData> GetEntirePageImage<TImageData>(IPageViewModel viewModel, Func<IList<string>, TImageData> getPageImageFunc)
        {
            // The path lookup is shared with the other overload. The image function runs on the
            // PDF scheduler with a longer retry delay than the thumbnail uses.
            return GetMergedEntirePagePaths(viewModel)
                .ObserveOn(_schedulerService.PdfScheduler)
                .SelectMany(
                    x => Observable
                        .Defer(() => Observable.Return(getPageImageFunc(x)))
                        .RetryAfterDelay(TimeSpan.FromMilliseconds(1000), 4, _schedulerService.PdfScheduler, delayOnExceptionTypes: typeof(ObjectDisposedException))
                )
                .FirstAsync();
        }

        private IObservable<IList<string>> GetMergedEntirePagePaths(IPageViewModel viewModel)
        {
            return viewModel.DownloadedPages
                .Where(x => x.FileType == typeof(Models.Editions.Pages.Page))
                .ToSignal()
                .StartWith(Unit.Default)
                .Select(_ => viewModel.PagePaths)
                .Where(async x => await _fileService.AreExistingFilesAsync(x))
                .FirstAsync();
        }

        private static IObservable<TImageData> GetPageImage<TImageData>(IObservable<TImageData> thumbnail, IObservable<TImageData> entire)
        {
            // Publishing shares one subscription to the full-page sequence between the TakeUntil
            // trigger and the merged output, so the full page is built once rather than once per
            // subscriber.
            var entirePermaRef = entire.Publish().PermaRef();

            // Thumbnail errors are caught and logged so they cannot end the merge, while full-page
            // errors reach the subscriber. The thumbnail stops as soon as the full page emits, so
            // a late thumbnail never replaces it.
            return Observable
                .Merge(
                    thumbnail.CatchAndLogException().TakeUntil(entirePermaRef),
                    entirePermaRef
                )
                .Where(imageData => imageData != null);
        }

        public IObservable<TImageData> GetPageImage<TImageData, TDrawArgs>(IPageViewModel viewModel, Func<IList<string>, TDrawArgs> getDrawArgsFunc, Func<IList<string>, TImageData> getThumbnailImageFunc, Func<TDrawArgs, TImageData> getPageImageFunc)
        {
            return GetPageImage(
                GetThumbnailImage(viewModel, getThumbnailImageFunc),
                GetEntirePageImage(viewModel, getDrawArgsFunc, getPageImageFunc)
            );
        }

        private IObservable<TImageData> GetEntirePageImage<TImageData, TDrawArgs>(IPageViewModel viewModel, Func<IList<string>, TDrawArgs> getDrawArgsFunc, Func<TDrawArgs, TImageData> getPageImageFunc)
        {
            // Draw arguments are built on the main scheduler before rendering moves to the PDF
            // scheduler. Publish().AutoConnect() shares that single run among subscribers.
            return GetMergedEntirePagePaths(viewModel)
                .ObserveOn(_schedulerService.MainScheduler)
                .Select(getDrawArgsFunc)
                .ObserveOn(_schedulerService.PdfScheduler)
                .SelectMany(x => Observable.Defer(() => Observable.Return(getPageImageFunc(x))).RetryAfterDelay(TimeSpan.FromMilliseconds(1000), 4, _schedulerService.PdfScheduler, delayOnExceptionTypes: typeof(ObjectDisposedException)))
                .FirstAsync()
                .Publish()
                .AutoConnect();
        }
    }
}

/*
 * Opens the platform share sheet for the app, articles, covers, pages, text widgets, content items
 * and local files. Each link-based method first gets a link from the dynamic link creator, or a
 * store URL for the app when dynamic links are off. It then switches to the main scheduler and
 * hands a ShareTextRequest to Xamarin.Essentials Share. Errors from any step go to an error dialog
 * through DoOnError and are then passed to CatchAndLogException. The link-based observables are
 * cold, so nothing happens until a caller subscribes.
 */
using Genesis.Logging;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Localization;
using DorleVan.Models.Articles;
using DorleVan.Models.Contents;
using DorleVan.Models.Device;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using System.Drawing;
using DorleVan.Models.Covers;

namespace DorleVan.Services.Sharing
{
    public sealed class SharingService : ISharingService
    {
        private readonly DeviceInfo _deviceInfo;
        private readonly IDynamicLinkCreator _dynamicLinkCreator;
        private readonly IStoreUrlProvider _storeUrlProvider;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IScheduler _mainScheduler;

        public SharingService(DeviceInfo deviceInfo, IDynamicLinkCreator dynamicLinkCreator, IStoreUrlProvider storeUrlProvider,
            IUserInteractionService userInteractionService, IScheduler mainScheduler)
        {
            _deviceInfo = deviceInfo;
            _dynamicLinkCreator = dynamicLinkCreator;
            _storeUrlProvider = storeUrlProvider;
            _userInteractionService = userInteractionService;
            _mainScheduler = mainScheduler;
        }

        /// <summary>
        /// Defer runs GetAppLink again for each subscription. Each share therefore checks IsEnabled
        /// at that moment and picks either the store URL or a freshly created dynamic link.
        /// </summary>
        public IObservable<Unit> ShareApp() =>
            Observable.Defer(() => GetAppLink().ObserveOn(_mainScheduler).SelectMany(x => ShareAppAsync(x).ToObservable()))
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        private IObservable<string> GetAppLink()
        {
            // When dynamic links are disabled, the store URL observable is returned as it is.
            // Otherwise the created Uri is turned into a string, so both branches yield the same
            // type.
            if (!_dynamicLinkCreator.IsEnabled)
            {
                return _storeUrlProvider.GetUrl();
            }

            return _dynamicLinkCreator.CreateForAppAsync().ToObservable()
                 .Select(x => x.ToString());
        }

        private Task ShareAppAsync(string appUrl)
        {
            var shareRequest = new ShareTextRequest
            {
                Title = Translations.share_subject,
                Subject = Translations.share_subject,
                Text = Translations.share_text.WithParams(_deviceInfo.AppName, appUrl)
            };

            return Share.RequestAsync(shareRequest);
        }

        /// <summary>
        /// FromAsync starts link creation only on subscription. ObserveOn then moves the share
        /// request onto the main scheduler, because link creation may finish on another thread.
        /// </summary>
        public IObservable<Unit> ShareArticle(Article article) =>
            Observable.FromAsync(_ => _dynamicLinkCreator.CreateForArticleAsync(article))
                .ObserveOn(_mainScheduler)
                .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        /// <summary>
        /// The article, page, text widget and content item paths all use this method. The link
        /// fills the single parameter of share_text_content.
        /// </summary>
        private Task ShareDynamicLinkAsync(Uri dynamicLink)
        {
            var shareRequest = new ShareTextRequest
            {
                Title = Translations.share_subject,
                Subject = Translations.share_subject,
                Text = Translations.share_text_content.WithParams(dynamicLink)
            };

            return Share.RequestAsync(shareRequest);
        }

        /// <summary>
        /// FirstAsync takes the one aggregated string, so a single share sheet opens for all covers
        /// together.
        /// </summary>
        public IObservable<Unit> ShareCovers(IEnumerable<Cover> covers) =>
            GetCoversShareText(covers)
                .FirstAsync()
                .ObserveOn(_mainScheduler)
                .SelectMany(x => ShareCoverTextAsync(x).ToObservable())
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        private IObservable<string> GetCoversShareText(IEnumerable<Cover> covers) =>
            covers.ToObservable()
                .SelectMany(async x =>
                {
                    var link = await _dynamicLinkCreator.CreateForCoverAsync(x);
                    // Each cover adds its title, a newline, its link and a blank line. For
                    // example, covers A and B give "A:\n<link>\n\nB:\n<link>\n\n".
                    return $"{x.Title}:\n{link}\n\n";
                })
                .Aggregate(string.Empty, (current, next) => current + next)
                .Select(x => Translations.share_text_content.WithParams(x));


        /// <summary>
        /// Uses the text already formatted by GetCoversShareText without changing it.
        /// </summary>
        private Task ShareCoverTextAsync(string text)
        {
            var shareRequest = new ShareTextRequest
            {
                Title = Translations.share_subject,
                Subject = Translations.share_subject,
                Text = text
            };

            return Share.RequestAsync(shareRequest);
        }

        public IObservable<Unit> SharePage(IPage page) =>
            Observable.FromAsync(_ => _dynamicLinkCreator.CreateForPageAsync(page))
                .ObserveOn(_mainScheduler)
                .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        /// <summary>
        /// The language is passed to link creation together with the widget.
        /// </summary>
        public IObservable<Unit> ShareTextWidget(Widget widget, string language) =>
            Observable.FromAsync(_ => _dynamicLinkCreator.CreateForTextWidgetAsync(widget, language))
                .ObserveOn(_mainScheduler)
                .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();

        public IObservable<Unit> ShareFile(string filePath)
        {
            var shareRequest = new ShareFileRequest
            {
                Title = Translations.share_chooser_text,
                File = new ShareFile(filePath),
                PresentationSourceBounds = new Rectangle(0, 20, 0, 0),
            };

            // Unlike the link paths, the request starts as soon as ShareFile is called, not on
            // subscription. It is also not moved onto the main scheduler.
            return Share.RequestAsync(shareRequest).ToObservable()
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();
        }
            
        /// <summary>
        /// Same flow as ShareArticle, except that the link is built from the content item.
        /// </summary>
        public IObservable<Unit> ShareContentItem(ContentItem contentItem) =>
            Observable.FromAsync(_ => _dynamicLinkCreator.CreateForContentItemAsync(contentItem))
                .ObserveOn(_mainScheduler)
                .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();
    }
}

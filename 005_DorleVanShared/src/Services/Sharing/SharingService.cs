/*
 * Builds share links for the app, articles, pages, text widgets, content items and sets of covers,
 * and hands them or a local file to the platform share sheet. Apart from ShareFile, each public
 * method creates its link first: GetAppLink falls back to the store URL when dynamic links are
 * disabled. It then moves to the main scheduler and calls Share.RequestAsync with translated title
 * and text. On failure, every pipeline starts an error dialog without awaiting it and then passes
 * the error to CatchAndLogException. The service holds no state beyond its injected dependencies.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.UserInteraction;

namespace DorleVan.Shared.Services.Sharing;

public sealed class SharingService : ISharingService {
    private readonly DeviceInfo _deviceInfo;
    private readonly IDynamicLinkCreator _dynamicLinkCreator;
    private readonly IStoreUrlProvider _storeUrlProvider;
    private readonly IUserInteractionService _userInteractionService;
    private readonly IScheduler _mainScheduler;

    public SharingService(
        DeviceInfo deviceInfo,
        IDynamicLinkCreator dynamicLinkCreator,
        IStoreUrlProvider storeUrlProvider,
        IUserInteractionService userInteractionService,
        IScheduler mainScheduler
    ) {
        _deviceInfo = deviceInfo;
        _dynamicLinkCreator = dynamicLinkCreator;
        _storeUrlProvider = storeUrlProvider;
        _userInteractionService = userInteractionService;
        _mainScheduler = mainScheduler;
    }

    /// <summary>
    /// Defer delays the IsEnabled check and link creation until subscription, so each subscription
    /// picks the link source anew instead of fixing it when ShareApp is called.
    /// </summary>
    public IObservable<Unit> ShareApp() {
        return Observable.Defer(() => GetAppLink()
            .ObserveOn(_mainScheduler)
            .SelectMany(x => ShareAppAsync(x).ToObservable())
        )
        .DoOnError(e => {
            // The dialog task is discarded so the stream does not wait for the user to close the
            // dialog before the error reaches CatchAndLogException.
            _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
        })
        .CatchAndLogException();
    }

    /// <summary>
    /// Both branches yield a string, so the created Uri is converted with ToString to match the
    /// store URL provider's output type.
    /// </summary>
    private IObservable<string> GetAppLink() {
        if (!_dynamicLinkCreator.IsEnabled) {
            return _storeUrlProvider.GetUrl();
        }
            
        return _dynamicLinkCreator.CreateForAppAsync()
            .ToObservable()
            .Select(x => x.ToString());
    }

    /// <summary>
    /// The share text takes two parameters: the app name from DeviceInfo and the link from
    /// GetAppLink.
    /// </summary>
    private Task ShareAppAsync(string appUrl) {
        return Share.RequestAsync(new ShareTextRequest {
            Title = Translations.share_subject,
            Subject = Translations.share_subject,
            Text = Translations.share_text.WithParams(_deviceInfo.AppName, appUrl),
        });
    }

    /// <summary>
    /// FromAsync starts link creation once per subscription; ObserveOn then moves the share request
    /// onto the main scheduler before the share UI is opened.
    /// </summary>
    public IObservable<Unit> ShareArticle(Article article) {
        return Observable.FromAsync(_ => _dynamicLinkCreator.CreateForArticleAsync(article))
            .ObserveOn(_mainScheduler)
            .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
            .DoOnError(e => {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            })
            .CatchAndLogException();
    }

    private Task ShareDynamicLinkAsync(Uri dynamicLink) {
        return Share.RequestAsync(new ShareTextRequest {
            Title = Translations.share_subject,
            Subject = Translations.share_subject,
            Text = Translations.share_text_content.WithParams(dynamicLink),
        });
    }

    /// <summary>
    /// FirstAsync takes the single combined text from GetCoversShareText. With no covers, Aggregate
    /// still emits its empty seed, so the share sheet opens with the template filled by an empty
    /// string.
    /// </summary>
    public IObservable<Unit> ShareCovers(IEnumerable<Cover> covers) {
        return GetCoversShareText(covers)
            .FirstAsync()
            .ObserveOn(_mainScheduler)
            .SelectMany(x => ShareCoverTextAsync(x).ToObservable())
            .DoOnError(e => {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            })
            .CatchAndLogException();
    }

    /// <summary>
    /// The async SelectMany creates links concurrently, so blocks are joined in the order the links
    /// finish, not the order of covers. For covers A and B where B's link returns first, the text
    /// is "B:\nurlB\n\nA:\nurlA\n\n" before it is placed into share_text_content.
    /// </summary>
    private IObservable<string> GetCoversShareText(IEnumerable<Cover> covers) {
        return covers.ToObservable()
            .SelectMany(async x => {
                var url = await _dynamicLinkCreator.CreateForCoverAsync(x);
                return $"{x.Title}:\n{url}\n\n";
            })
            .Aggregate(string.Empty, (current, next) => current + next)
            .Select(x => Translations.share_text_content.WithParams(x));
    }
    

    /// <summary>
    /// The text arrives already formatted, so it is passed through unchanged.
    /// </summary>
    private Task ShareCoverTextAsync(string text) {
        return Share.RequestAsync(new ShareTextRequest {
            Title = Translations.share_subject,
            Subject = Translations.share_subject,
            Text = text,
        });
    }

    public IObservable<Unit> SharePage(IPage page) {
        return Observable.FromAsync(_ => _dynamicLinkCreator.CreateForPageAsync(page))
            .ObserveOn(_mainScheduler)
            .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
            .DoOnError(e => {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            })
            .CatchAndLogException();
    }

    public IObservable<Unit> ShareTextWidget(Widget widget, string language) {
        return Observable.FromAsync(_ => _dynamicLinkCreator.CreateForTextWidgetAsync(widget, language))
            .ObserveOn(_mainScheduler)
            .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
            .DoOnError(e => {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            })
            .CatchAndLogException();
    }

    /// <summary>
    /// Unlike the other methods, Share.RequestAsync starts as soon as ShareFile is called, not on
    /// subscription, and it is not moved onto the main scheduler. The bounds give the share UI a
    /// zero-size anchor 20 units from the top.
    /// </summary>
    public IObservable<Unit> ShareFile(string filePath) {
        var request = new ShareFileRequest {
            Title = Translations.share_chooser_text,
            File = new ShareFile(filePath),
            PresentationSourceBounds = new Microsoft.Maui.Graphics.Rect(0, 20, 0, 0)
        };
        return Share.RequestAsync(request).ToObservable()
            .DoOnError(e => {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            })
            .CatchAndLogException();
    }

    /// <summary>
    /// Same flow as ShareArticle, with the link created for a content item.
    /// </summary>
    public IObservable<Unit> ShareContentItem(ContentItem contentItem) {
        return Observable.FromAsync(_ => _dynamicLinkCreator.CreateForContentItemAsync(contentItem))
            .ObserveOn(_mainScheduler)
            .SelectMany(x => ShareDynamicLinkAsync(x).ToObservable())
            .DoOnError(e => {
                _ = _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            })
            .CatchAndLogException();
    }
}

/*
 * Exercises the content feed, page hotzones and on-device widgets through the shared AppFixture,
 * driving view models directly and reading back what they navigated to. The first two tests build
 * a view model, activate it for the test's scope and wait on its observables. They take the
 * navigation parameter the view model recorded and feed it into the next view model, such as the
 * contents carousel. The last test runs a scripted host session and checks its transcript.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Tests;

/// <summary>Hotzones and widgets on a page, the content feed and its items, search in an edition.</summary>
[Collection("App")]
public class WidgetsJobTests(AppFixture app)
{
    [Fact]
    public void Content_feed_loads_the_feed_page_with_the_token_and_a_feed_link_opens_its_item_and_summary()
    {
        app.Synced();
        var cover = AppFixture.Wait(AppFixture.Get<ICoversRepository>().FetchCover(1001), _ => true);
        var feed = new ContentFeedViewModel(cover, "cover_detail");
        using var _ = feed.Activator.Activate();

        // Waits until the feed publishes a web view source; the cast expects one that carries its
        // own request headers.
        var source = (CustomHeaderWebViewSource)AppFixture.Wait(feed.WhenAnyValue(x => x.WebViewSource), x => x != null);
        Assert.StartsWith(app.BaseUrl + "/api/editions/edition-1001/feed", source.Url);
        var request = new HttpRequestMessage(HttpMethod.Get, source.Url);
        // Single throws unless the source has exactly one header, whose value is resent as
        // Authorization so the test fetches the page the web view would load.
        request.Headers.Add("Authorization", source.Headers.Single().Item2);
        var page = app.Http.Send(request).Content.ReadAsStringAsync().Result;
        // Takes the first href on the feed page as the link to tap; with no match, Value is an
        // empty string.
        var link = System.Text.RegularExpressions.Regex.Match(page, "href=\"([^\"]+)\"").Groups[1].Value;

        // The first recorded navigation parameter for the carousel is the item the intercepted
        // link resolved to.
        feed.HandleUrlInterception(new Shared.Models.UrlInterception(true, link, source.Url));
        var item = (ContentItem)app.Navigated("ContentsCarouselView")[0];
        var carousel = new ContentsCarouselViewModel(x => new ContentItemViewModel(x), item, "content_feed");
        using var __ = carousel.Activator.Activate();
        // Polled rather than checked once, because the carousel fills its current item, summary
        // and audio state after activation.
        AppFixture.Eventually(() => carousel.CurrentViewModel?.ContentItem.Headline == "Winter market opens" && carousel.HasSummary && carousel.HasAudio);

        carousel.NavigateToContentSummaryViewCommand.Execute().Wait();
        Assert.Contains("forty stalls", (string)app.Navigated("ContentSummaryView")[0]);
    }

    [Fact]
    public void A_content_hotzone_opens_the_contents_carousel_on_its_own_item()
    {
        // Only the first page of edition 1001 is used.
        var pages = CoversTests.Read(app, 1001).Take(1).Cast<Shared.Models.Editions.Pages.Page>().ToArray();
        // Hotzone rectangles are computed for a 1080 by 1920 view, so the tap below uses those
        // coordinates.
        var hotzones = new HotzonesViewModel(pages, 1080, 1920);
        using var _ = new PageViewModel(pages, hotzones).Activator.Activate();
        using var __ = hotzones.Activator.Activate();
        // Single fails the test unless exactly one hotzone on the page holds a content widget.
        var content = AppFixture.Wait(hotzones.WhenAnyValue(x => x.HotzoneViewModels), x => x.Count > 0).Single(x => x.Widget.Type == "content");

        // The tap lands 10 units inside the hotzone's top-left corner, within its rectangle;
        // disposing ends the tap subscription with the test.
        using var tap = hotzones.SetTappedCenter(Observable.Return(new System.Drawing.PointF(content.Rect.X + 10, content.Rect.Y + 10)));

        var carousel = new ContentsCarouselViewModel(x => new ContentItemViewModel(x), (ContentItem)app.Navigated("ContentsCarouselView")[0], "reader");
        using var ___ = carousel.Activator.Activate();
        AppFixture.Eventually(() => carousel.CurrentViewModel?.ContentItem.Headline == "The winter timetable");
    }

    /// <summary>
    /// On the device, in a free edition: a tap on the text hotzone opens the text mode, whose speech button speaks the
    /// text; search in the edition lists the page of a match; the image hotzone opens the gallery; the audio hotzone plays
    /// in the page and the video hotzone opens the video. A voucher opens a paid edition, whose HTML widget shows its page.
    /// </summary>
    [Fact]
    public void Host_taps_on_hotzones_open_text_mode_speech_gallery_media_and_html_widget()
    {
        // One command per line; splitting on a newline followed by "> " gives one chunk per
        // command, beginning with the command text and holding its output.
        var run = app.Host("widgets-data", "wait Editions 60\ntap Editions\nwait titleLabel 60\ntap Harbour Weekly 1/2025\nwait ButtonOpenEdition 60\ntap ButtonOpenEdition\n"
                       + "wait HotzoneView 60\ntap HotzoneView 5\nwait SpeakIcon 30\ntap SpeakIcon\nscreen\ntap CancelSpeakIcon\ntap CloseIcon\n"
                       + "wait HotzoneView 30\ntap View_Navigation_SearchButton\ntype SearchTextView ferry\nsubmit SearchTextView\nwait SearchResults_ResultsCount 20\nscreen\n"
                       + "swipe lockedViewPager left\ntap HotzoneView 3\nwait image_view 30\nscreen\nback\nswipe lockedViewPager left\ntap HotzoneView 3\nscreen\ntap HotzoneView 2\nwait VideoView 30\nscreen\nback\nback\n"
                       + "wait Editions 30\nhome\ntap voucher\nwait voucherInput 30\ntype voucherInput CUSTOMS-3\ntap Send voucher\nwait go_to_edition_button 30\ntap go_to_edition_button\n"
                       + "wait HotzoneView 60\nswipe lockedViewPager left\ntap HotzoneView 1\nwait webView 30\nscreen\n").Split("\n> ");
        // Returns the first screen dump that contains the marker, or else the whole transcript, so
        // a failed assertion prints everything the host did.
        string Screen(string marker) => run.FirstOrDefault(x => x.StartsWith("screen") && x.Contains(marker)) ?? string.Join("\n> ", run);

        // The speech output is read from the chunk of the tap on the speak button.
        Assert.Contains("spoken: winter market opens forty stalls", run.First(x => x.StartsWith("tap SpeakIcon")));
        Assert.Contains("CancelSpeakIcon  IconButton", Screen("==== TextWidgetCarouselActivity"));
        Assert.Contains("displayTextLabel  TextView \"...y this week", Screen("SearchResults_ResultsCount  TextView \"1 results\""));
        Assert.Contains("image_view  PhotoView [image", Screen("==== ImageGalleryActivity"));
        Assert.Contains("HideableMediaController [playing]", Screen("HideableMediaController"));
        Assert.Contains("widgets/1001033.mp4]", Screen("==== VideoActivity"));
        Assert.Contains("webView  WebView [The customs hall Built in 1888", Screen("==== HtmlWidgetActivity"));
    }
}

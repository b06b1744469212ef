/*
 * Checks reading edition 1001, the downloads and my-editions tabs, and two scripted runs of the
 * device host. The view-model tests first put edition 1001 on the device through CoversTests.Read,
 * or sync and redeem a voucher, and then check what the reader, the downloaded covers or the
 * user's covers list. The host tests pass app.Host a data folder name and a newline-separated
 * script of wait, tap, swipe, back and screen commands. They split the output at each "\n> "
 * prompt and look for the expected views in the entries that start with "screen".
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Tests;

/// <summary>Reading, the downloads and my-editions tabs, help overlays, accessibility.</summary>
[Collection("App")]
public class CoversReadingJobTests(AppFixture app)
{
    [Fact]
    public void A_page_tapped_in_the_pages_overview_is_where_the_reader_jumps()
    {
        CoversTests.Read(app, 1001);
        // A predicate that is always true takes the first cover the repository emits.
        var cover = AppFixture.Wait(AppFixture.Get<ICoversRepository>().FetchCover(1001), _ => true);
        var reader = new ReaderViewModel(cover, EditionAuthorizeResponse.Create(app.BaseUrl), "cover_detail") { DeviceOrientation = DeviceOrientation.Portrait };
        AppFixture.Eventually(() => reader.Pages?.Count == 3);

        // The disposable from SetClickedPageIndexes is kept until the test ends, so the clicked
        // index 2 stays connected while the reader's jump is awaited.
        using var _ = new PagesViewModel(1001).SetClickedPageIndexes(Observable.Return(2));

        AppFixture.Eventually(() => reader.JumpedPagePosition == 2);
    }

    [Fact]
    public void Downloads_tab_lists_the_editions_on_the_device()
    {
        CoversTests.Read(app, 1001);

        var downloads = new DownloadedCoversViewModel();

        AppFixture.Eventually(() => downloads.CoverViewModels.Items.Any(x => x.Cover.Id == 1001));
        // Every listed edition, not only 1001, must still have its folder on disk.
        Assert.All(downloads.CoverViewModels.Items, x => Assert.True(Directory.Exists(FilePaths.GetPathToEdition(x.Cover.Id))));
    }

    [Fact]
    public void My_editions_tab_lists_an_edition_the_user_holds_by_voucher_and_no_other()
    {
        app.Synced();
        // The redemption runs inside app.AndSynced, so the user covers read below are expected to
        // include the voucher's edition.
        app.AndSynced(() => new VoucherViewModel("kiosk") { VoucherCode = "TRAVEL-5" }.RedeemVoucherCommand.Execute().Wait());

        var mine = new UserCoversViewModel(new CoverCategorySelector(categoriesRepository: AppFixture.Get<UserCoverCategoriesRepository>()));
        AppFixture.Eventually(() => mine.CurrentCategoryNode != null);
        mine.FetchCoversPageOfCurrentCategoryCommand.Execute().Wait();

        AppFixture.Eventually(() => mine.CoverViewModels.Items.Any(x => x.Cover.Id == 1005));
        // 1001 and 1002 are editions the user does not hold, so neither may show up among the
        // user's covers.
        Assert.DoesNotContain(mine.CoverViewModels.Items, x => x.Cover.Id is 1001 or 1002);
    }

    /// <summary>
    /// On the device: the reader of a free edition shows its navigation help once (closed by its button) and a swipe
    /// turns the page; with the screen reader on, the drawer starts with a "close" item that closes it.
    /// </summary>
    [Fact]
    public void Host_reader_shows_its_help_and_turns_pages_and_the_screen_reader_gets_a_drawer_close_item()
    {
        // The last screen dump is taken after the help is closed and one left swipe is made, so it
        // must show page 2 of 3.
        var reading = app.Host("reading-data", "wait Editions 60\ntap Editions\nwait titleLabel 60\ntap Harbour Weekly 1/2025\nwait ButtonOpenEdition 60\ntap ButtonOpenEdition\n"
                                               + "wait closeButton 60\nscreen\ntap closeButton\nwait lockedViewPager 30\nswipe lockedViewPager left\nscreen\n").Split("\n> ");

        Assert.Contains(reading, x => x.StartsWith("screen") && x.Contains("HelpOverlay") && x.Contains("closeButton"));
        Assert.Contains("lockedViewPager  ObservableViewPager [page 2/3]", reading.Last(x => x.StartsWith("screen")));

        // A "talkback" file containing "on" in this data folder turns the screen reader on for the
        // next host run in that folder.
        File.WriteAllText(Path.Combine(app.Folder, "reading-data", "talkback"), "on");
        var drawer = app.Host("reading-data", "wait Editions 60\nhome\nwait close 30\nscreen\ntap close\nscreen\n").Split("\n> ");

        // Shows matches a line that starts with the item name followed by a space, so "close" does
        // not match a "closeButton" line.
        static bool Shows(string screen, string item) => screen.Split('\n').Any(x => x.StartsWith(item + " "));
        Assert.Contains(drawer, x => x.StartsWith("screen") && Shows(x, "close") && Shows(x, "settings"));
        // The last screen dump is taken after the tap on close, and it has no settings item, which
        // shows that the drawer has closed.
        Assert.False(Shows(drawer.Last(x => x.StartsWith("screen")), "settings"));
    }

    /// <summary>On the device: an edition left at its last page opens on that page again.</summary>
    [Fact]
    public void Host_reader_reopens_an_edition_on_the_page_it_was_left_at()
    {
        // The open steps run twice: once to open the edition and once to reopen it after back.
        var open = "wait titleLabel 60\ntap Harbour Weekly 1/2025\nwait ButtonOpenEdition 60\ntap ButtonOpenEdition\n";
        // Two left swipes from page 1 reach page 3 of 3. Waiting 3 seconds for "nothing" gives the
        // reopened reader time before the screen dump.
        var reading = app.Host("reopening-data", "wait Editions 60\ntap Editions\n" + open + "wait closeButton 60\ntap closeButton\n"
                                 + "swipe lockedViewPager left\nswipe lockedViewPager left\nback\n" + open + "wait nothing 3\nscreen\n").Split("\n> ");

        Assert.Contains("lockedViewPager  ObservableViewPager [page 3/3]", reading.Last(x => x.StartsWith("screen")));
    }
}

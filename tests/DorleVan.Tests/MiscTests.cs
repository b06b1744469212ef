/*
 * Exercises bookmarks, topics, legal links, promotion banners, dynamic and intercepted links, and
 * the storage limit through the app's services and view models. Each test first syncs the app or
 * reads edition 1001 through CoversTests.Read. It then drives one service or view model and checks
 * the result in an observable, on disk through FilePaths, or in the parameters app.Navigated
 * returns for a named view. The tests that change bookmarks or the storage limit put them back
 * before they end, because the tests of the App collection share one fixture.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Bookmarks;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.Web;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Tests;

[Collection("App")]
public class MiscTests(AppFixture app)
{
    [Fact]
    public void A_page_bookmark_is_kept_with_its_thumbnail_and_removed_by_a_second_toggle()
    {
        var page = CoversTests.Read(app, 1001)[1];
        var bookmarks = AppFixture.Get<IBookmarksService>();

        // TogglePageBookmarked yields true when the toggle adds the bookmark and false when it
        // removes it, as the second toggle below shows.
        Assert.True(bookmarks.TogglePageBookmarked(1001, page).Wait());
        Assert.Equal([page.Id], AppFixture.Wait(bookmarks.GetBookmarks(1001), x => x.Count > 0).Select(x => x.Page.Id));
        // Adding the bookmark also writes the page's thumbnail to its bookmark image path.
        Assert.True(File.Exists(FilePaths.GetPathToBookmarkImage(1001, page.Id)));

        Assert.False(bookmarks.TogglePageBookmarked(1001, page).Wait());
        AppFixture.Wait(bookmarks.GetBookmarks(1001), x => x.Count == 0);
    }

    [Fact]
    public void Two_bookmarks_of_one_edition_both_list_in_the_bookmarks_tab()
    {
        var pages = CoversTests.Read(app, 1001);
        var bookmarks = AppFixture.Get<IBookmarksService>();
        Assert.True(bookmarks.TogglePageBookmarked(1001, pages[0]).Wait());
        Assert.True(bookmarks.TogglePageBookmarked(1001, pages[2]).Wait());

        var tab = new BookmarksViewModel();

        // Edition 1001's group must list pages 0 and 2 in that order; the `== true` turns a
        // missing group into a false result instead of a null one.
        AppFixture.Eventually(() => tab.BookmarkGroups?.SingleOrDefault(x => x.Key == 1001)?.Select(x => x.Page.Id).SequenceEqual([pages[0].Id, pages[2].Id]) == true);
        // Toggling both pages again removes the two bookmarks, so later tests start without them.
        bookmarks.TogglePageBookmarked(1001, pages[0]).Wait();
        bookmarks.TogglePageBookmarked(1001, pages[2]).Wait();
    }

    [Fact]
    public void Two_topics_tapped_in_a_row_each_switch_the_editions_to_their_own_category()
    {
        app.Synced();
        var topics = AppFixture.Get<ITopicsViewModel>();
        topics.ViewHeight = 800;
        AppFixture.Eventually(() => topics.TopicViewModels?.Count == 3);
        // The one editions selector has to follow both taps in turn: Specials to category 3, then
        // Weekly to category 2.
        using var editions = new CoverCategorySelector(1);

        foreach (var (title, id) in new[] { ("Specials", 3L), ("Weekly", 2L) })
        {
            topics.TopicViewModels.Single(x => x.Title == title).SetCurrentCategoryCommand.Execute().Wait();
            AppFixture.Wait(editions.GetCurrentCategory(), x => x.Id == id);
        }
    }

    [Fact]
    public void Imprint_lists_the_legal_links_and_opens_one_in_the_browser()
    {
        app.Synced();
        var links = new ExternalLinksViewModel("legal");
        AppFixture.Eventually(() => links.ExternalLinks?.Count > 0);

        // Single requires exactly one legal link. Opening it must navigate to InternalBrowser with
        // the imprint page URL as the first parameter.
        links.OpenExternalLink(links.ExternalLinks.Single());

        Assert.Equal(app.BaseUrl + "/files/pages/imprint.html", app.Navigated("InternalBrowser")[0]);
    }

    [Fact]
    public void Promotion_banners_open_their_edition_and_their_view()
    {
        app.Synced();
        var carousel = AppFixture.Get<IPromotionCarouselViewModel>();
        AppFixture.Eventually(() => carousel.PromotionItemViewModels?.Count > 0);
        // Each action string must belong to exactly one banner, or Single throws.
        IPromotionItemViewModel Banner(string action) => carousel.PromotionItemViewModels.Single(x => x.PromotionItem.Action == action);

        Banner("goto_edition").HandleItemTappedCommand.Execute().Wait();
        Assert.Equal(1001, ((Shared.Models.Covers.Cover)app.Navigated("Reader")[0]).Id);
        Banner("goto_view").HandleItemTappedCommand.Execute().Wait();
        // The result is not used; the test relies on app.Navigated for the VoucherView check.
        app.Navigated("VoucherView");
    }

    [Fact]
    public void A_dynamic_link_to_a_paid_edition_opens_its_detail_and_an_intercepted_article_link_its_article()
    {
        app.Synced();
        // Edition 1002 is paid, so the link is expected to open its detail view rather than the
        // reader.
        AppFixture.Get<IDynamicLinkService>().OnDynamicLinkReceived($"{app.BaseUrl}/deeplink?profile_id=100&view=edition&edition_id=1002");
        Assert.Equal(1002, ((Shared.Models.Covers.Cover)app.Navigated("CoverDetailView")[0]).Id);

        var interceptor = AppFixture.Get<IUrlInterceptorService>();
        var articleLink = $"{app.BaseUrl}/deeplink?profile_id=100&view=article&article_id=501";
        Assert.True(interceptor.WillIntercept(articleLink));
        // Only the deeplink form is intercepted; a plain page on the same host is not.
        Assert.False(interceptor.WillIntercept(app.BaseUrl + "/files/pages/about.html"));
        interceptor.TryInterceptAsync(articleLink).Wait();
        // The article ids are the third navigation parameter, here an array holding only 501.
        Assert.Equal(new long[] { 501 }, app.Navigated("ArticlesCarouselView")[2]);
    }

    [Fact]
    public void A_lower_storage_limit_deletes_the_least_recently_opened_editions_only_when_the_user_agrees()
    {
        app.Synced();
        var covers = AppFixture.Get<ICoversRepository>();
        // Deleting the editions folder leaves only the two editions created below, so the limit
        // chooses between those two alone.
        if (Directory.Exists(FilePaths.GetEditionsFolderPath()))
            Directory.Delete(FilePaths.GetEditionsFolderPath(), true);
        foreach (var (id, year) in new[] { (1002L, 2020), (1003L, 2021) })
        {
            Directory.CreateDirectory(FilePaths.GetPagesFolderPath(id));
            // Edition 1002 gets the earlier last-opened date, 2020 against 2021, so it is the one
            // a lower limit removes first.
            covers.UpdateCoversLastOpenedDate(id, new DateTimeOffset(year, 1, 1, 0, 0, 0, TimeSpan.Zero)).Wait();
        }
        var storage = AppFixture.Get<IStorageService>();
        var answer = LimitVerifyAction.Cancelled;
        // The handler answers the storage service's confirmation with whatever answer holds at the
        // moment it is asked, so the test can change the answer between the two calls.
        using var _ = storage.Interaction.RegisterHandler(x => x.SetOutput(answer));
        var limit = storage.Limit;

        // With the cancelled answer, the result is Declined, edition 1002 is kept and the limit
        // stays unchanged.
        Assert.Equal(LimitVerifyResult.Declined, storage.SetLimitAsync(1).Result);
        Assert.True(Directory.Exists(FilePaths.GetPathToEdition(1002)));
        Assert.Equal(limit, storage.Limit);

        answer = LimitVerifyAction.Verified;
        // Agreeing to a limit of 1 deletes 1002, the edition opened least recently, and keeps
        // 1003.
        Assert.Equal(LimitVerifyResult.Verified, storage.SetLimitAsync(1).Result);
        Assert.False(Directory.Exists(FilePaths.GetPathToEdition(1002)));
        Assert.True(Directory.Exists(FilePaths.GetPathToEdition(1003)));
        AppFixture.Eventually(() => storage.Limit == 1);
        // Restoring the earlier limit keeps the change from reaching the other tests.
        storage.SetLimitAsync(limit).Wait();
        AppFixture.Eventually(() => storage.Limit == limit);
    }
}

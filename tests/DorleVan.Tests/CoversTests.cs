/*
 * Tests for the covers screens: paging and sub-category filtering of the cover list, which detail
 * buttons show for free and paid editions, and downloading and cancelling an edition for the
 * reader. Cover fetches a cover by id, and Detail builds its detail view model, so each test
 * starts from a screen that is ready. Read opens the reader the same way the screens do and
 * returns the pages once they are on disk; it is public so other tests can reuse it. Every test
 * starts from app.Synced(), either directly or through Read.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.ViewModels;
using DynamicData;
using ReactiveUI;

namespace DorleVan.Tests;

[Collection("App")]
public class CoversTests(AppFixture app)
{
    /// <summary>The detail screen once its authorization has come back.</summary>
    static CoverDetailViewModel Detail(Cover cover)
    {
        var detail = new CoverDetailViewModel(cover);
        // Authorization is non-public, so it is read by reflection. Waiting until it is set and
        // the progress indicator is gone means any button flag checked afterwards reflects the
        // authorized state.
        var authorization = typeof(CoverDetailViewModel).GetProperty("Authorization", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        AppFixture.Eventually(() => authorization.GetValue(detail) != null && !detail.ShowsProgressIndicator);
        return detail;
    }

    /// <summary>
    /// The predicate accepts any value, so this takes the first cover the repository emits.
    /// </summary>
    static Cover Cover(long id) => AppFixture.Wait(AppFixture.Get<ICoversRepository>().FetchCover(id), _ => true);

    [Fact]
    public void Covers_tab_shows_the_first_page_of_a_category_and_the_next_page_on_demand()
    {
        app.Synced();
        var covers = new CoversViewModel(new CoverCategorySelector(1));
        AppFixture.Eventually(() => covers.CurrentCategoryNode != null);
        covers.FetchCoversPageOfCurrentCategoryCommand.Execute().Wait();
        // The first page holds 4 covers, and the next page brings the count to 6, so that page
        // adds 2.
        AppFixture.Eventually(() => covers.CoverViewModels.Count == 4);

        covers.FetchNextCoversPageCommand.Execute().Wait();

        AppFixture.Eventually(() => covers.CoverViewModels.Count == 6);
        // In the expected order, 1004 and 1005 come last; they are the two covers that arrive
        // after the first four.
        Assert.Equal([1006, 1003, 1002, 1001, 1004, 1005], covers.CoverViewModels.Items.Select(x => x.Cover.Id));
    }

    [Fact]
    public void Choosing_a_sub_category_shows_only_its_covers()
    {
        app.Synced();
        var covers = new CoversViewModel(new CoverCategorySelector(1));
        AppFixture.Eventually(() => covers.CoverViewModels.Count >= 4);

        // Swapping in a one-value observable selects node 3. The assertion below sorts the ids, so
        // the order within the sub-category does not matter.
        covers.SelectedCategoryNodeSignals = Observable.Return(covers.CurrentCategoryNode.FindNodeWithId(3));

        AppFixture.Eventually(() => covers.CoverViewModels.Items.Select(x => x.Cover.Id).Order().SequenceEqual([1004L, 1005]));
    }

    [Theory]
    [InlineData(1001, false)]
    [InlineData(1002, true)]
    public void Cover_detail_offers_reading_a_free_edition_and_preview_purchase_voucher_for_a_paid_one(long id, bool paid)
    {
        app.Synced();
        var detail = Detail(Cover(id));

        // For 1001 only the reader button shows; for 1002 the preview, purchase and voucher
        // buttons show instead. The flags may settle after authorization, so the check is repeated
        // until it holds.
        AppFixture.Eventually(() => detail.ShowsNavigateToReaderButton != paid && detail.ShowsNavigateToPreviewButton == paid
                                    && detail.ShowsNavigateToPurchaseViewButton == paid && detail.ShowsNavigateToVoucherViewButton == paid);
    }

    /// <summary>Opens the reader from the cover detail as the screens do and waits for every page.</summary>
    public static IList<Shared.Models.Editions.Pages.IPage> Read(AppFixture app, long id)
    {
        app.Synced();
        var cover = Cover(id);
        Detail(cover).NavigateToReaderCommand.Execute().Wait();
        // The navigation's second argument is the authorize response that the detail command
        // passed on to the Reader screen.
        var reader = new ReaderViewModel(cover, (EditionAuthorizeResponse)app.Navigated("Reader")[1], "cover_detail");
        reader.DownloadEditionCommand.Execute().Wait();
        // A filled Pages list is not enough here: every page also needs its PDF and its thumbnail
        // on disk.
        AppFixture.Eventually(() => reader.Pages?.Count > 0 && reader.Pages.All(x => File.Exists(FilePaths.GetPathToPagePdfFile(x))
                                                                           && File.Exists(FilePaths.GetPathToPageThumbnail(x))));
        return reader.Pages;
    }

    [Fact]
    public void Downloading_an_edition_reports_each_of_its_pages_as_it_lands()
    {
        app.Synced();
        var cover = Cover(1004);
        Detail(cover).NavigateToReaderCommand.Execute().Wait();
        var reader = new ReaderViewModel(cover, (EditionAuthorizeResponse)app.Navigated("Reader")[1], "cover_detail");
        // The stream is connected before the download starts, and Replay keeps what it records.
        // The later Take therefore sees page events emitted before it subscribed.
        var landed = AppFixture.Get<IDownloadService>().GetDownloadedFiles(1004).Where(x => x.FileType == typeof(Shared.Models.Editions.Pages.Page)).Replay();
        using var _ = landed.Connect();

        reader.DownloadEditionCommand.Execute().Wait();

        AppFixture.Eventually(() => reader.Pages?.Count == 2);
        // Take(n).Count() ends only after n page events, so this shows one reported file per page.
        Assert.Equal(reader.Pages.Count, AppFixture.Wait(landed.Take(reader.Pages.Count).Count(), _ => true));
    }

    [Fact]
    public void Reading_a_free_edition_downloads_every_page_encrypted()
    {
        var pages = Read(app, 1001);

        Assert.Equal(3, pages.Count);
        var file = FilePaths.GetPathToPagePdfFile(pages[0]);
        // The stored bytes lack the PDF header, while the decrypted bytes start with it.
        Assert.False(File.ReadAllBytes(file).AsSpan().StartsWith("%PDF"u8));
        Assert.True(AppFixture.Get<IEncryptionService>().GetDecryptedBytes(file).AsSpan().StartsWith("%PDF"u8));
    }

    [Fact]
    public void Cancelling_an_edition_download_signals_once_its_folder_is_deleted()
    {
        Read(app, 1001);
        // Waiting for Inactive keeps the cancel from overlapping the download that Read started.
        AppFixture.Wait(AppFixture.Get<IDownloadService>().GetDownloadState(1001), x => x == Shared.Models.Download.DownloadState.Inactive);
        var operation = new DownloadEditionOperation(Shared.Models.Download.DownloadArgs.Create(1001, null), AppFixture.Get<IEditionsRepository>(),
            AppFixture.Get<Shared.Services.File.IFileService>(), AppFixture.Get<IDownloadFileService>(), 1, System.Reactive.Concurrency.TaskPoolScheduler.Default);

        AppFixture.Wait(operation.Cancel(), _ => true);

        Assert.False(Directory.Exists(FilePaths.GetPathToEdition(1001)));

        // A deletion that is done at once still signals to the caller of Cancel.
        var quick = new DownloadEditionOperation(Shared.Models.Download.DownloadArgs.Create(1001, null), AppFixture.Get<IEditionsRepository>(),
            NSubstitute.Substitute.For<Shared.Services.File.IFileService>(), AppFixture.Get<IDownloadFileService>(), 1, System.Reactive.Concurrency.TaskPoolScheduler.Default);
        // No assertion follows; the test depends on Wait getting a value from Cancel even though
        // the file service is a substitute.
        AppFixture.Wait(quick.Cancel(), _ => true);
    }
}

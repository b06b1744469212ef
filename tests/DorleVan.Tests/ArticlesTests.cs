/*
 * Drives the articles, search and kiosk-files view models against a synced app fixture and checks
 * what they show. List builds an articles view model for category selector 10. It waits until the
 * first page holds at least three articles, fetches the next page and returns the four articles
 * the two pages hold; two of the tests share it. Every test syncs the app before it builds a view
 * model. The kiosk-files test then builds the detail from the parameter recorded for the detail
 * view's navigation and checks the file passed to the share substitute.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.ViewModels;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using NSubstitute;
using ReactiveUI;

namespace DorleVan.Tests;

[Collection("App")]
public class ArticlesTests(AppFixture app)
{
    Article[] List()
    {
        app.Synced();
        var articles = new ArticlesViewModel(new ArticleCategorySelector(10));
        // The first page has to be there before the next one is fetched; the `?.` is needed
        // because Articles may still be null at this point.
        AppFixture.Eventually(() => articles.Articles?.Count >= 3);
        articles.FetchNextArticlesPageCommand.Execute().Wait();
        AppFixture.Eventually(() => articles.Articles.Count == 4);
        return articles.Articles.ToArray();
    }

    [Fact]
    public void Articles_tab_lists_the_first_page_and_the_next_on_demand()
    {
        // Ordering the ids lets the check ignore the order in which the two pages are listed.
        Assert.Equal([501, 502, 503, 504], List().Select(x => x.Id).Order());
    }

    [Fact]
    public void A_free_article_opens_in_full_and_a_paid_one_as_preview_with_its_paywall()
    {
        var articles = List();
        var free = new ArticleViewModel(articles.Single(x => x.Id == 501));
        var paid = new ArticleViewModel(articles.Single(x => x.Id == 504));

        AppFixture.Eventually(() => free.TextZoom > 0 && paid.TextZoom > 0);
        free.LoadCommand.Execute().Wait();
        paid.LoadCommand.Execute().Wait();

        AppFixture.Eventually(() => free.Source != null);
        Assert.False(free.IsPreview);
        // Only the full article's source is expected to carry a grant parameter; the paid one is
        // checked only through IsPreview and its purchase button.
        Assert.Contains("grant=", free.Source);
        AppFixture.Eventually(() => paid.IsPreview);
        var paywall = new ArticlePaymentViewModel(paid.Article);
        AppFixture.Eventually(() => paywall.ButtonVisibilities.purchaseButton);
    }

    [Fact]
    public void Searching_finds_editions_by_their_text_and_articles_by_theirs()
    {
        app.Synced();
        var search = new SearchViewModel();
        var covers = new SearchResultsViewModel(true, TabType.Covers);
        var articles = new SearchResultsViewModel(true, TabType.Articles);
        AppFixture.Eventually(() => search.TabTypes?.Count == 2 && covers.ResultsCountText != null && articles.ResultsCountText != null);

        // The single query "ferry" is expected to reach both result view models, covers and
        // articles.
        search.SearchQueries = Observable.Return("ferry");

        AppFixture.Eventually(() => covers.SearchResults?.Count > 0 && articles.SearchResults?.Count > 0);
        // Distinct reduces the check to which editions match, not how many results each one
        // yields.
        Assert.Equal([1001, 1006], covers.SearchResults.Select(x => x.Id).Distinct().Order());
        Assert.Equal([501], articles.SearchResults.Select(x => x.Id).Distinct());
    }
}

[Collection("App")]
public class KioskFilesTests(AppFixture app)
{
    [Fact]
    public void Files_tab_lists_the_files_and_the_detail_downloads_one_and_hands_it_to_the_share_sheet()
    {
        app.Synced();
        var files = new KioskFilesViewModel(new KioskFileCategorySelector(20));
        AppFixture.Eventually(() => files.KioskFileItemViewModels?.Count == 2);
        files.KioskFileItemViewModels[0].NavigateToDetailViewCommand.Execute().Wait();
        var detail = new KioskFileDetailViewModel((Shared.Models.KioskFiles.KioskFile)app.Navigated("KioskFileDetailView")[0]);
        AppFixture.Wait(detail.DownloadKioskFileCommand.CanExecute, x => x);

        // DefaultIfEmpty lets Wait return when the command completes without a value, where Wait
        // alone would throw on an empty sequence.
        detail.DownloadKioskFileCommand.Execute().DefaultIfEmpty().Wait();

        var shared = (ShareFileRequest)AppFixture.Shares.ReceivedCalls().Last().GetArguments()[0];
        // The shared file has to start with the PDF header bytes, so an empty or failed download
        // fails here.
        Assert.True(File.ReadAllBytes(shared.File.FullPath).AsSpan().StartsWith("%PDF"u8));
    }
}

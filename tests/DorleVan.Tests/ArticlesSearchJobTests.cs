using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using NSubstitute;
using ReactiveUI;
using SelectionMode = DorleVan.Shared.Models.SelectionMode;

namespace DorleVan.Tests;

[Collection("App")]
public class ArticlesSearchJobTests(AppFixture app)
{
    static TabMetaData Tab(TabType type) =>
        AppFixture.Get<IAppSettingsRepository>().ProfileSettings.BrandingSettings.Tabs.Single(x => x.Type == type).MetaData;

    [Fact]
    public void A_long_pressed_cover_shared_as_link_hands_its_edition_deep_link_to_the_share_sheet()
    {
        app.Synced();
        var covers = new CoversViewModel(new CoverCategorySelector(1));
        AppFixture.Eventually(() => covers.CoverViewModels?.Count >= 4);
        covers.Activator.Activate();
        var selection = covers.SelectionModeService;
        using var _ = selection.ChooseSelectionModeInteraction.RegisterHandler(x => x.SetOutput(SelectionMode.ShareDynamicLink));
        AppFixture.Shares.ClearReceivedCalls();

        using var held = covers.SetLongClickedCovers(Observable.Return(covers.CoverViewModels.Items.First(x => x.Cover.Id == 1006)));
        AppFixture.Eventually(() => selection.IsActionEnabled && selection.CurrentMode == SelectionMode.ShareDynamicLink);
        selection.ExecuteAction();

        AppFixture.Eventually(() => AppFixture.Shares.ReceivedCalls().Any());
        var shared = (ShareTextRequest)AppFixture.Shares.ReceivedCalls().Last().GetArguments()[0];
        Assert.Contains($"link={app.BaseUrl}/deeplink?profile_id=100&edition_id=1006&view=edition", Uri.UnescapeDataString(shared.Text));
        AppFixture.Eventually(() => selection.CurrentMode == SelectionMode.None);
    }

    [Fact]
    public void Web_view_tab_opens_its_page()
    {
        app.Synced();
        var tab = new WebViewTabViewModel(Tab(TabType.WebView));

        Assert.Contains("About the Harbour Weekly", app.Http.GetStringAsync(tab.Url).Result);
    }

    [Fact]
    public void Chatbot_tab_opens_the_chat_page_with_the_users_token()
    {
        app.Synced();
        var tab = new ChatbotTabViewModel(Tab(TabType.Chatbot));

        AppFixture.Eventually(() => tab.WebViewSource is CustomHeaderWebViewSource);
        var chat = (CustomHeaderWebViewSource)tab.WebViewSource;
        var token = AppFixture.Wait(AppFixture.Get<IUsersRepository>().GetCurrentAuthToken(), x => !string.IsNullOrEmpty(x));
        Assert.Equal(("Authorization", $"Token {token}"), chat.Headers.Single());
        Assert.Contains("Ask the Harbour Weekly", app.Http.GetStringAsync(chat.Url).Result);
    }
}

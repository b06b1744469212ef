/*
 * Exercises the covers list's long-press selection modes, the web view tab and the chatbot tab
 * against the synced test content. The cover tests long-press a cover through SetLongClickedCovers
 * and retry until the selection service enables the chosen mode. They then run ExecuteAction and
 * read what the substituted share sheet or mail composer received, or check that the edition's
 * folder is gone. The host test drives the Android host with a script and inspects its last screen
 * dump.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using NSubstitute;
using ReactiveUI;
using SelectionMode = DorleVan.Shared.Models.SelectionMode;

namespace DorleVan.Tests;

[Collection("App")]
public class ArticlesSearchJobTests(AppFixture app)
{
    /// <summary>
    /// Single throws unless the branding has exactly one tab of that type.
    /// </summary>
    static TabMetaData Tab(TabType type) =>
        AppFixture.Get<IAppSettingsRepository>().ProfileSettings.BrandingSettings.Tabs.Single(x => x.Type == type).MetaData;

    [Fact]
    public void A_long_pressed_cover_shared_as_link_hands_its_edition_deep_link_to_the_share_sheet()
    {
        app.Synced();
        var covers = new CoversViewModel(new CoverCategorySelector(1));
        AppFixture.Eventually(() => covers.CoverViewModels?.Count >= 4);
        // Activation starts the view model's activation-bound work; disposing the handle at the
        // end deactivates it.
        using var active = covers.Activator.Activate();
        var selection = covers.SelectionModeService;
        using var _ = selection.ChooseSelectionModeInteraction.RegisterHandler(x => x.SetOutput(SelectionMode.ShareDynamicLink));
        // Shares is static and shared by all tests, so earlier calls are cleared before counting.
        AppFixture.Shares.ClearReceivedCalls();

        // A long press selects the cover once its cell has taken the new mode (within the quarter second the service waits).
        AppFixture.Eventually(() =>
        {
            // The subscription is held for 300 ms, longer than the service's quarter-second wait,
            // before it is disposed. A failed try is cancelled so that the next one starts with no
            // mode.
            using (covers.SetLongClickedCovers(Observable.Return(covers.CoverViewModels.Items.First(x => x.Cover.Id == 1006)))) Thread.Sleep(300);
            if (selection.IsActionEnabled && selection.CurrentMode == SelectionMode.ShareDynamicLink) return true;
            selection.Cancel();
            return false;
        });
        selection.ExecuteAction();

        AppFixture.Eventually(() => AppFixture.Shares.ReceivedCalls().Any());
        var shared = (ShareTextRequest)AppFixture.Shares.ReceivedCalls().Last().GetArguments()[0];
        // The share text escapes the link, so it is unescaped before matching profile 100 and
        // edition 1006.
        Assert.Contains($"link={app.BaseUrl}/deeplink?profile_id=100&edition_id=1006&view=edition", Uri.UnescapeDataString(shared.Text));
        AppFixture.Eventually(() => selection.CurrentMode == SelectionMode.None);
    }

    [Fact]
    public void A_long_pressed_cover_is_deleted_from_the_device_once_confirmed_and_shared_as_pdf_link_by_mail()
    {
        CoversTests.Read(app, 1001);
        var covers = new CoversViewModel(new CoverCategorySelector(1));
        AppFixture.Eventually(() => covers.CoverViewModels?.Count >= 4);
        using var active = covers.Activator.Activate();
        var selection = covers.SelectionModeService;
        // The handler closes over this variable, so setting it to SharePdf later changes the
        // answer given to the second long press.
        var mode = SelectionMode.Deletion;
        using var _ = selection.ChooseSelectionModeInteraction.RegisterHandler(x => x.SetOutput(mode));
        void LongPressAndAct()
        {
            // A long press selects the cover once its cell knows it can (its files on the device are found after the list is shown).
            AppFixture.Eventually(() =>
            {
                using (covers.SetLongClickedCovers(Observable.Return(covers.CoverViewModels.Items.First(x => x.Cover.Id == 1001)))) Thread.Sleep(300);
                if (selection.IsActionEnabled && selection.CurrentMode == mode) return true;
                selection.Cancel();
                return false;
            });
            selection.ExecuteAction();
            AppFixture.Eventually(() => selection.CurrentMode == SelectionMode.None);
        }

        // Only the delete confirmation gets button 0; every other dialog gets -1. The finally
        // block restores -1 for all dialogs, so later tests are not confirmed by accident.
        app.Root.Dialogs.Answer = x => x.Title == Shared.Translations.alert_dialog_delete_selected_editions_title ? 0 : -1;
        try { LongPressAndAct(); }
        finally { app.Root.Dialogs.Answer = _ => -1; }
        AppFixture.Eventually(() => !Directory.Exists(FilePaths.GetPathToEdition(1001)));

        mode = SelectionMode.SharePdf;
        AppFixture.Mails.ClearReceivedCalls();
        LongPressAndAct();
        // Mails was cleared just before, so the PDF share must have composed exactly one mail.
        var mail = (EmailMessage)AppFixture.Mails.ReceivedCalls().Single().GetArguments()[0];
        Assert.Equal($"Harbour Weekly 1/2025:\n{app.BaseUrl}/files/editions/1001/edition.pdf\n\n", mail.Body);
    }

    /// <summary>On the device: while a selection mode runs, the toolbar's cancel icon ends it instead of opening the drawer.</summary>
    [Fact]
    public void Host_toolbar_cancel_icon_ends_the_selection_mode()
    {
        // Each scripted command is echoed after "> ", so splitting on it gives one chunk per
        // command. The last chunk starting with "screen" is the dump taken after home.
        var screens = app.Host("selection-data", "wait Editions 60\ntap Editions\nwait titleLabel 60\nhold titleLabel 1\nwait ButtonRight 30\ntap ButtonRight\n"
                                                 + "wait share_deeplink 30\nhome\nwait search 30\nscreen\n").Split("\n> ");

        var last = screens.Last(x => x.StartsWith("screen"));
        // Once the mode has ended, the toolbar shows the menu item again and neither the share nor
        // the settings item.
        Assert.Contains("home  navigation Toolbar item menu", last);
        Assert.DoesNotContain("share_deeplink", last);
        Assert.DoesNotContain("settings", last);
    }

    [Fact]
    public void Web_view_tab_opens_its_page()
    {
        app.Synced();
        var tab = new WebViewTabViewModel(Tab(TabType.WebView));

        Assert.Equal(app.BaseUrl + "/files/pages/about/", tab.Url);
        // The tuple is (requested URL, tab URL); another page under the backend's files/pages is
        // not intercepted.
        Assert.False(tab.ShouldInterceptUrlFunc((app.BaseUrl + "/files/pages/imprint/", tab.Url)));
        // A page fails to load once the tab has started (its message is set, empty while online).
        AppFixture.Eventually(() => tab.ErrorMessage != null);
        tab.HandlePageLoadFailed();
        AppFixture.Eventually(() => tab.ShowsErrorMessage && tab.ErrorMessage == Shared.Translations.webview_tab_page_load_failed);
    }

    [Fact]
    public void Chatbot_tab_opens_the_chat_page_with_the_users_token()
    {
        app.Synced();
        var tab = new ChatbotTabViewModel(Tab(TabType.Chatbot));

        AppFixture.Eventually(() => tab.WebViewSource is CustomHeaderWebViewSource);
        var chat = (CustomHeaderWebViewSource)tab.WebViewSource;
        // The token is taken once it is non-empty, since the repository may first report an empty
        // one.
        var token = AppFixture.Wait(AppFixture.Get<IUsersRepository>().GetCurrentAuthToken(), x => !string.IsNullOrEmpty(x));
        // The web view source carries exactly one header: the user's token.
        Assert.Equal(("Authorization", $"Token {token}"), chat.Headers.Single());
        // Fetching the URL directly confirms that the backend serves the chat page.
        Assert.Contains("Ask the Harbour Weekly", app.Http.GetStringAsync(chat.Url).Result);
    }
}

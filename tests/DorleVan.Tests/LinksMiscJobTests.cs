using System.Reactive.Linq;
using DorleVan.Shared;
using DorleVan.Shared.Models.Promotions;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.StoreReview;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NSubstitute;
using Plugin.StoreReview;
using ReactiveUI;

namespace DorleVan.Tests;

[Collection("App")]
public class LinksMiscJobTests(AppFixture app)
{
    [Fact]
    public void Analytics_opt_in_is_asked_once_and_keeps_the_readers_consent()
    {
        app.Synced();
        var settings = AppFixture.Get<IUserSettingsRepository>();
        var appSettings = Substitute.For<IAppSettingsRepository>();
        appSettings.BuildSettings.Returns(JsonConvert.DeserializeObject<BuildSettings>("{\"analytics_enabled\":true}"));
        var optIn = new AnalyticsDialogService(AppFixture.Get<INavigationService>(), app.Root.Dialogs, appSettings, settings);
        settings.SetShouldShowAnalyticsOptInDialog(true).Wait();
        AppFixture.Wait(settings.ShouldShowAnalyticsOptInDialog(), x => x);
        app.Root.Dialogs.Answer = x => x.Title == Translations.alert_dialog_analytics_opt_in_title ? UserInteractionResult.NeutralReply : -1;
        try
        {
            optIn.HandleShowOptInDialogAsync().Wait();
            AppFixture.Wait(settings.ShouldShowAnalyticsOptInDialog(), x => !x);
            optIn.HandleShowOptInDialogAsync().Wait();

            Assert.Single(app.Root.Dialogs.Shown, x => x.Title == Translations.alert_dialog_analytics_opt_in_title);
            Assert.True(settings.IsAnalyticsEnabled().FirstAsync().Wait());
        }
        finally
        {
            app.Root.Dialogs.Answer = _ => -1;
            lock (app.Root.Dialogs.Shown) app.Root.Dialogs.Shown.Clear();
            settings.SetIsAnalyticsEnabled(false).Wait();
        }
    }

    [Fact]
    public void A_crash_log_left_by_a_crash_is_sent_to_the_backend_at_the_next_start()
    {
        app.Synced();
        var folder = Path.Combine(app.Folder, "crashlogs") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        var log = Path.Combine(folder, "crashlog_1.json");
        File.WriteAllText(log, "{\"message\":\"Boom\",\"stack_trace\":\"System.Exception: Boom\",\"platform\":\"android\"}");

        CrashLogger.InitializeAsync(folder).Wait();

        // The file goes only once the backend took it.
        Assert.False(File.Exists(log));
    }

    [Fact]
    public void Start_migrates_the_settings_of_an_older_version()
    {
        app.Synced();
        var settings = AppFixture.Get<IUserSettingsRepository>();
        settings.SetShouldAskForStoreReview(false).Wait();
        settings.SetMigrationVersion(1003).Wait();

        app.Sync();

        // The step from version 3 asks for a store review again.
        Assert.True(settings.ShouldAskForStoreReview().Wait());
        Assert.Equal(1006, settings.GetMigrationVersion().Wait());

        // The host's first start where an older client kept its token (of an account the backend knows) in the default
        // shared preferences: the migration stores it and removes it from the file; the second start does not try again.
        var token = (string)JObject.Parse(app.Http.PostAsync(app.BaseUrl + "/api/profiles/100/account", null).Result.Content.ReadAsStringAsync().Result)["auth_token"];
        var data = Path.Combine(app.Folder, "migration-data");
        var preferences = Path.Combine(Directory.CreateDirectory(Path.Combine(data, "shared_prefs")).FullName, "com.dorlevan.kiosk_preferences.xml");
        File.WriteAllText(preferences, $"<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n<map>\n    <string name=\"auth_token\">{token}</string>\n</map>\n");

        app.Host("migration-data", "wait Editions 60\n");

        Assert.DoesNotContain("Couldn't restore auth token", File.ReadAllText(Path.Combine(data, "log.txt")));
        Assert.Contains(JObject.Parse(File.ReadAllText(Path.Combine(data, "files", "default.realm")))["objects"], x => (string)x["AuthToken"] == token);
        Assert.DoesNotContain("auth_token", File.ReadAllText(preferences));

        app.Host("migration-data", "wait Editions 60\n");

        Assert.DoesNotContain("Couldn't restore auth token", File.ReadAllText(Path.Combine(data, "log.txt")));
    }

    [Fact]
    public void A_store_review_is_asked_for_once_after_the_usage_threshold_and_the_rating_banner_opens_the_store_page()
    {
        app.Synced();
        var settings = AppFixture.Get<IUserSettingsRepository>();
        settings.SetShouldAskForStoreReview(true).Wait();
        var shown = new List<string>();
        StoreReviewImplementation.ShowReviewPage = x => { lock (shown) shown.Add(x ?? "this app"); };
        try
        {
            var main = new ViewModelActivator();
            var review = AppFixture.Get<IStoreReviewService>().InitializeAsync(main);
            // The main view comes back to the front until the review has been asked for.
            AppFixture.Eventually(() => { using (main.Activate()) return review.IsCompleted; });

            Assert.Equal(new[] { "this app" }, shown);
            Assert.False(settings.ShouldAskForStoreReview().FirstAsync().Wait());

            var rating = JsonConvert.DeserializeObject<PromotionItem>("{\"id\":9,\"action\":\"goto_view\",\"target\":\"rating\"}");
            new PromotionItemViewModel(rating).HandleItemTappedCommand.Execute().Wait();
            Assert.Equal(new[] { "this app", "org.example.kiosk" }, shown);
        }
        finally
        {
            StoreReviewImplementation.ShowReviewPage = null;
        }
    }

    /// <summary>
    /// The host opened as a tapped notification: the notification's message shows (38); then the drawer
    /// shares the app (35) and shows the static page (46), and a phone link in the web-view tab goes to
    /// the dialer (40).
    /// </summary>
    [Fact]
    public void Host_opened_by_a_notification_shows_it_then_shares_the_app_shows_a_static_page_and_dials_a_web_view_link()
    {
        var output = app.Host("links-data", "wait Hello 60\ntap OK\nwait Editions 30\nhome\ntap sharing\nhome\ntap static_html\nwait GoBackIcon 30\nback\n" +
                                            "tap About\nwait WebView 30\nlink tel:+4940123\nscreen\n", "--notification", "title=Hello&body=New+issue+out");

        string Between(string from, string to) => output[output.IndexOf(from, StringComparison.Ordinal)..output.IndexOf(to, StringComparison.Ordinal)];
        Assert.Contains("textMessage  TextView \"New issue out\"", output[..output.IndexOf("> tap OK", StringComparison.Ordinal)]);
        Assert.Contains($"opened outside the app: android.intent.action.SEND Kiosk: {app.BaseUrl}/l/?link=", Between("> tap sharing", "> tap static_html"));
        Assert.Matches("==== WebViewActivity ====\nWebView  WebViewPro \\[page .+\\]", Between("> tap static_html", "> tap About"));
        Assert.Contains("opened outside the app: android.intent.action.DIAL tel:+4940123", output[output.IndexOf("> link tel", StringComparison.Ordinal)..]);
    }

    /// <summary>
    /// The host started as the multi-kiosk app (build settings naming the parent profile 300) opens the products
    /// screen with both products (36); choosing the second switches the app to its profile, with its own tabs and covers.
    /// </summary>
    [Fact]
    public void Host_started_as_the_multi_kiosk_app_lists_the_products_and_the_second_shows_its_own_covers()
    {
        var assets = Directory.CreateDirectory(Path.Combine(app.Folder, "products-assets")).FullName;
        File.WriteAllText(Path.Combine(assets, "build_settings.json"), File.ReadAllText(Path.Combine(app.Folder, "host-assets", "build_settings.json"))
            .Replace("profiles/100/", "profiles/300/").Replace("\"profile_id\": 100", "\"profile_id\": 300"));

        var output = app.Host("products-data", "wait BoxView 60\ntap BoxView 2\nwait titleLabel 60\n", "--assets", assets);

        var products = output[..output.IndexOf("> tap BoxView 2", StringComparison.Ordinal)];
        Assert.Contains("==== ProductsActivity ====\n-  BoxView Harbour Weekly: the island's news every Monday", products);
        Assert.Contains("-  BoxView Island Sailing: boats, races and tides once a month", products);
        var second = output[output.IndexOf("> tap BoxView 2", StringComparison.Ordinal)..];
        Assert.Contains("TextView \"Issues\" *selected*", second);
        Assert.Contains("titleLabel  TextView \"Island Sailing 2/2025\"", second);
        Assert.DoesNotContain("Harbour Weekly", second);
    }

    /// <summary>
    /// A link to the Specials category opens a new install on the Editions tab, filtered to Specials (39), though the
    /// server's translations arrive around the link and rebuild the tab pages.
    /// </summary>
    [Fact]
    public void Host_opened_by_a_category_link_starts_on_the_editions_tab_with_that_category()
    {
        var link = $"{app.BaseUrl}/l/?link={Uri.EscapeDataString($"{app.BaseUrl}/deeplink?profile_id=100&view=editions&category_id=3")}&apn=org.example.kiosk";

        var screen = app.Host("category-link-data", "wait Travel Special 60\nwait nothing 5\nscreen\n", "--link", link).Split("\n> screen").Last();

        Assert.Contains("TextView \"Editions\" *selected*", screen);
        Assert.Contains("textTitle  TextView \"SPECIALS\"", screen);
    }
}

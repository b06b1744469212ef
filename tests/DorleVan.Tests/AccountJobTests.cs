using System.Reactive.Linq;
using DorleVan.Shared.Models.Users;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Tests;

/// <summary>The drawer's account jobs: subscriptions, account, settings, help.</summary>
[Collection("App")]
public class AccountJobTests(AppFixture app)
{
    /// <summary>
    /// Reads under a lock on the list. The list keeps dialogs from earlier tests, so callers
    /// compare a count taken before a step with one taken after it.
    /// </summary>
    int Shown(string text)
    {
        lock (app.Root.Dialogs.Shown) return app.Root.Dialogs.Shown.Count(x => x.Message?.Contains(text) == true);
    }

    [Fact]
    public void Subscription_offers_name_the_profiles_subscription_and_buying_one_ends_unpaid()
    {
        app.Synced();
        var cancelled = Shown("UserCancelled");
        var purchase = new PurchaseViewModel("kiosk", null);
        AppFixture.Eventually(() => purchase.PurchasableSubscriptions?.Any() == true);
        var offer = Assert.Single(purchase.PurchasableSubscriptions);
        Assert.Equal("Weekly for a month", offer.SubscriptionType.Title);

        purchase.PurchaseSubscription(offer.SubscriptionType).Wait();

        AppFixture.Eventually(() => Shown("UserCancelled") > cancelled);
        // The condition _ => true takes the first value the repository gives.
        Assert.Empty(AppFixture.Wait(AppFixture.Get<ISubscriptionsRepository>().GetPurchasedSubscriptions(), _ => true));
    }

    [Fact]
    public void Account_changes_email_and_password_only_with_the_current_password_and_logs_out_to_an_anonymous_user()
    {
        app.Synced();
        var users = AppFixture.Get<IUsersRepository>();
        // A new address each run, so registering never meets an existing account.
        var email = $"account-{Guid.NewGuid():N}@example.org";
        app.AndSynced(() => users.RegisterUser(new User(email, "secret")).Wait());
        var account = new AccountViewModel();
        AppFixture.Eventually(() => account.Email == email);
        var dialogs = app.Root.Dialogs;
        var refused = Shown("current password is wrong");
        try
        {
            // Answer 0 accepts confirmations; PromptTexts answer the text prompts in the order
            // they ask.
            dialogs.Answer = _ => 0;
            account.Email = "new-" + email;
            dialogs.PromptTexts = ["wrong"];
            // A wrong current password faults the command, shows a refusal and leaves the stored
            // email as it was.
            Assert.ThrowsAny<Exception>(() => account.ChangeEmailCommand.Execute().Wait());
            AppFixture.Eventually(() => Shown("current password is wrong") > refused);
            Assert.Equal(email, AppFixture.Wait(users.GetCurrentEmail(), x => !string.IsNullOrEmpty(x)));

            dialogs.PromptTexts = ["secret"];
            account.ChangeEmailCommand.Execute().Wait();
            AppFixture.Wait(users.GetCurrentEmail(), x => x == "new-" + email);
            dialogs.PromptTexts = ["changed", "changed", "secret"];
            account.ChangePasswordCommand.Execute().Wait();

            // DefaultIfEmpty keeps Wait from throwing when the command completes with no value.
            app.AndSynced(() => account.LogoutUserCommand.Execute().DefaultIfEmpty().Wait());
            AppFixture.Wait(users.IsCurrentUserAnonymous(), x => x);
        }
        finally
        {
            // Restored even when a step fails, so later tests get the default answers.
            dialogs.Answer = _ => -1;
            dialogs.PromptTexts = null;
        }
        // Logging in with the new email and password shows that both changes were stored.
        app.AndSynced(() => users.LoginUser(new User("new-" + email, "changed")).Wait());
        AppFixture.Wait(users.IsCurrentUserAnonymous(), x => !x);
        app.AndSynced(() => users.LogoutUser().Wait());
    }

    [Fact]
    public void Settings_keep_the_download_and_reader_choices_for_the_next_settings_screen()
    {
        app.Synced();
        var settings = new SettingsViewModel();
        // Waits for the loaded settings before changing them.
        AppFixture.Eventually(() => settings.ShouldShowHotzones);

        settings.SetDownloadOnlyViaWifiSetting(true).Wait();
        settings.SetShowHotzonesSetting(false).Wait();

        var reopened = new SettingsViewModel();
        AppFixture.Eventually(() => reopened.ShouldDownloadOnlyViaWifi && !reopened.ShouldShowHotzones);
        // Puts the defaults back for later tests.
        settings.SetDownloadOnlyViaWifiSetting(false).Wait();
        settings.SetShowHotzonesSetting(true).Wait();
    }

    [Fact]
    public void Help_deletes_the_account_only_when_confirmed_and_goes_on_with_a_new_anonymous_user()
    {
        app.Synced();
        var users = AppFixture.Get<IUsersRepository>();
        var help = new HelpViewModel(app.Root.ResolveDeviceInfo());
        var before = AppFixture.Wait(users.GetCurrentPublicUserId(), x => !string.IsNullOrEmpty(x));

        // Under the default answer nothing is confirmed, so the public user id stays the same.
        help.DeleteUserCommand.Execute().DefaultIfEmpty().Wait();
        Assert.Equal(before, AppFixture.Wait(users.GetCurrentPublicUserId(), _ => true));
        app.Root.Dialogs.Answer = _ => 0;
        try
        {
            app.AndSynced(() => help.DeleteUserCommand.Execute().DefaultIfEmpty().Wait());
        }
        finally
        {
            app.Root.Dialogs.Answer = _ => -1;
        }

        // A confirmed delete goes on with a different, anonymous user.
        AppFixture.Wait(users.GetCurrentPublicUserId(), x => !string.IsNullOrEmpty(x) && x != before);
        AppFixture.Wait(users.IsCurrentUserAnonymous(), x => x);
        help.NavigateToHelpOverlayCarouselCommand.Execute().Wait();
        app.Navigated("HelpOverlayCarouselView");

        // The server refuses to delete another profile's account: an error, not a user to store.
        Assert.ThrowsAny<Exception>(() => AppFixture.Get<Shared.Services.TORDENIA.IPMXEndpointsService>().DeleteUser(app.BaseUrl + "/api/profiles/300.json").Wait());
    }
}

using System.Reactive.Linq;
using DorleVan.Shared.Models.TORDENIA;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Tests;

[Collection("App")]
public class AccountTests(AppFixture app)
{
    static SignInViewModel SignIn(string email, string password)
    {
        var signIn = new SignInViewModel("kiosk") { Email = email, Password = password, PasswordConfirm = password };
        // Started once the branding has reached the screen.
        AppFixture.Eventually(() => signIn.ShowsRegistrationButton);
        return signIn;
    }

    [Fact]
    public void Registering_signs_the_user_in_and_a_wrong_password_is_refused_with_the_backends_message()
    {
        app.Synced();
        var users = AppFixture.Get<IUsersRepository>();
        var email = $"reader-{Guid.NewGuid():N}@example.org";
        var register = SignIn(email, "secret");
        // An article's paywall offers sign-in to the anonymous user and stops offering it once signed in.
        var paywall = new ArticlePaymentViewModel(new Shared.Models.Articles.Article());
        AppFixture.Eventually(() => paywall.ButtonVisibilities.signInButton);
        register.HandleRegisterButtonTapCommand.Execute().Wait();
        AppFixture.Eventually(() => register.ShowsRegistrationForm);
        var finished = register.FinishViewSignals.FirstAsync().Replay();
        finished.Connect();
        // The sign-in starts a content sync; the logins below wait for its end, so that they do not race its requests.
        var synced = AppFixture.Get<IPMXDataService>().CurrentFetchingDataType.SkipWhile(x => x == TORDENIADataType.None).FirstAsync(x => x == TORDENIADataType.None).Replay();
        synced.Connect();

        register.HandleRegisterButtonTapCommand.Execute().Wait();

        finished.Timeout(TimeSpan.FromSeconds(10)).Wait();
        Assert.False(AppFixture.Wait(users.IsCurrentUserAnonymous(), _ => true));
        AppFixture.Eventually(() => !paywall.ButtonVisibilities.signInButton);
        synced.Timeout(TimeSpan.FromSeconds(20)).Wait();

        var wrong = SignIn(email, "wrong");
        wrong.LoginUserCommand.Execute().DefaultIfEmpty().Wait();
        AppFixture.Eventually(() => app.Root.Dialogs.Shown.Any(x => x.Message?.Contains("E-mail address or password is wrong") == true));

        var right = SignIn(email, "secret");
        finished = right.FinishViewSignals.FirstAsync().Replay();
        finished.Connect();
        right.LoginUserCommand.Execute().Wait();
        finished.Timeout(TimeSpan.FromSeconds(10)).Wait();
    }
}

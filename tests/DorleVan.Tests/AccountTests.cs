/*
 * Drives the sign-in view models against the test backend. It registers a fresh address and checks
 * that the user is no longer anonymous and that an article's paywall drops its sign-in button. It
 * then checks that a wrong password puts the backend's message in a dialog, and that the right
 * password finishes the view. Each step that signs in runs inside AndSynced, so the content sync
 * it starts ends before the next step begins.
 */
using System.Reactive.Linq;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Tests;

[Collection("App")]
public class AccountTests(AppFixture app)
{
    static SignInViewModel SignIn(string email, string password)
    {
        // PasswordConfirm repeats the password so that the registration form's check of the two
        // passwords can pass.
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
        // A new Guid per run keeps the address unused, so registration cannot collide with an
        // account the backend already holds.
        var email = $"reader-{Guid.NewGuid():N}@example.org";
        var register = SignIn(email, "secret");
        // An article's paywall offers sign-in to the anonymous user and stops offering it once signed in.
        var paywall = new ArticlePaymentViewModel(new Shared.Models.Articles.Article());
        AppFixture.Eventually(() => paywall.ButtonVisibilities.signInButton);
        register.HandleRegisterButtonTapCommand.Execute().Wait();
        AppFixture.Eventually(() => register.ShowsRegistrationForm);
        // The second tap registers only once the form's address and passwords are checked.
        AppFixture.Wait(register.HandleRegisterButtonTapCommand.CanExecute, x => x);
        // Replay plus Connect starts listening before the tap, so a finish signal raised during
        // Execute is not lost.
        var finished = register.FinishViewSignals.FirstAsync().Replay();
        finished.Connect();

        app.AndSynced(() => register.HandleRegisterButtonTapCommand.Execute().Wait());

        finished.Timeout(TimeSpan.FromSeconds(10)).Wait();
        // The first value is taken whatever it is, and it must be false: the registered user is
        // signed in.
        Assert.False(AppFixture.Wait(users.IsCurrentUserAnonymous(), _ => true));
        AppFixture.Eventually(() => !paywall.ButtonVisibilities.signInButton);

        var wrong = SignIn(email, "wrong");
        // A refused login may end the command with no value; DefaultIfEmpty keeps Wait from
        // throwing on that empty sequence.
        wrong.LoginUserCommand.Execute().DefaultIfEmpty().Wait();
        AppFixture.Eventually(() => app.Root.Dialogs.Shown.Any(x => x.Message?.Contains("E-mail address or password is wrong") == true));

        var right = SignIn(email, "secret");
        finished = right.FinishViewSignals.FirstAsync().Replay();
        finished.Connect();
        app.AndSynced(() => right.LoginUserCommand.Execute().Wait());
        finished.Timeout(TimeSpan.FromSeconds(10)).Wait();
    }
}

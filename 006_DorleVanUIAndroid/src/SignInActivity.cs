/*
 * Runs a sign-in screen that can switch into a registration form, with an ISignInViewModel driving
 * it. OnLoadView looks up and labels the widgets, then applies branding colors.
 * OnViewModelAttached has two parts. On the main scheduler it feeds button taps, keyboard Done
 * actions and text edits into the view model. On the binding scheduler it watches view-model flags
 * that set error texts, the title, visibility, button spinners and the login/register swap
 * animation. Every subscription is added to the disposables passed in, so they all end together,
 * and the back key is ignored when branding settings require login first.
 */
using Android.App;
using Android.Content.Res;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Google.Android.Material.TextField;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.UI.Android;

[Activity(Label = "")]
public class SignInActivity : ModalActivityBase<ISignInViewModel>
{
    TextView DescriptionTextView { get; set; }
    CircularProgressButton LoginButton { get; set; }
    CircularProgressButton RegisterButton { get; set; }
    EditText EmailInput { get; set; }
    EditText PasswordInput { get; set; }
    EditText PasswordConfirmInput { get; set; }
    TextInputLayout EmailInputLayout { get; set; }
    TextInputLayout PasswordInputLayout { get; set; }
    TextInputLayout PasswordConfirmInputLayout { get; set; }
    TextView PasswordResetButton { get; set; }
    TextView BackToLoginButton { get; set; }

    /// <summary>
    /// Layout that supplies every widget InitViews looks up by id.
    /// </summary>
    protected override int LayoutResId => Resource.Layout.activity_signin;

    public SignInActivity()
    {
    }

    public SignInActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    protected override ISignInViewModel? CreateViewModel()
    {
        // The perf scope is disposed when the method returns, so it measures only the view model's
        // construction.
        using var perf = Logger.Perf($"Create {typeof(SignInViewModel).FullName}");
        return new SignInViewModel(
            openedFrom: OpenedFrom);
    }

    protected override void OnLoadView(CompositeDisposable disposables)
    {
        // InitViews must run before InitColors, because InitColors uses the view properties that
        // InitViews assigns.
        base.OnLoadView(disposables);
        InitViews();
        InitColors();
    }

    void InitViews()
    {
        DescriptionTextView = FindViewById<TextView>(Resource.Id.descriptionTextView);
        // Lets the links in the hyperlink-formatted description respond to taps; the description
        // text itself is set later from the ShowsRegistrationButton stream and by the form
        // animations.
        DescriptionTextView.MovementMethod = LinkMovementMethod.Instance;
        LoginButton = FindViewById<CircularProgressButton>(Resource.Id.loginButton);
        LoginButton.Text = Translations.button_text_login;
        RegisterButton = FindViewById<CircularProgressButton>(Resource.Id.registerButton);
        RegisterButton.Text = Translations.button_text_register;
        EmailInput = FindViewById<EditText>(Resource.Id.emailInput);
        EmailInputLayout = FindViewById<TextInputLayout>(Resource.Id.emailInputLayout);
        EmailInputLayout.Hint = Translations.hint_mail;
        PasswordInput = FindViewById<EditText>(Resource.Id.passwordInput);
        PasswordInputLayout = FindViewById<TextInputLayout>(Resource.Id.passwordInputLayout);
        PasswordInputLayout.Hint = Translations.hint_password;
        PasswordConfirmInput = FindViewById<EditText>(Resource.Id.passwordConfirmInput);
        PasswordConfirmInputLayout = FindViewById<TextInputLayout>(Resource.Id.passwordConfirmInputLayout);
        PasswordConfirmInputLayout.Hint = Translations.hint_password_repeat;
        PasswordResetButton = FindViewById<TextView>(Resource.Id.passwordResetButton);
        PasswordResetButton.TextFormatted = Translations.button_text_password_reset.ToUnderlineFormattedText();
        BackToLoginButton = FindViewById<TextView>(Resource.Id.backToLoginButton);
        BackToLoginButton.TextFormatted = Translations.back_to_login.ToUnderlineFormattedText();
        // The back-to-login link starts hidden from accessibility; only AnimateRegistrationFormIn
        // turns it on, and AnimateRegistrationFormOut turns it off again.
        BackToLoginButton.SetIsAccessible(false);
    }

    void InitColors()
    {
        // One color selector is shared by the two underlined text buttons below.
        var kioskTextColors = ColorSelectors.KioskText;
        
        DescriptionTextView.SetTextColor(ColorsDictionary.KioskText);
        DescriptionTextView.SetLinkTextColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
        EmailInput.ApplyBrandingColors();
        EmailInputLayout.ApplyBrandingColors();
        PasswordInput.ApplyBrandingColors();
        PasswordInputLayout.ApplyBrandingColors();
        PasswordConfirmInput.ApplyBrandingColors();
        PasswordConfirmInputLayout.ApplyBrandingColors();
        LoginButton.ApplyPrimaryColors();
        RegisterButton.ApplySecondaryColors();
        BackToLoginButton.SetTextColor(kioskTextColors);
        PasswordResetButton.SetTextColor(kioskTextColors);
    }

    protected override void OnViewModelAttached(CompositeDisposable disposables)
    {
        // Input wiring runs on the main scheduler because it hooks widget events; the Register tap
        // and Done on the confirm field both lead to the same registration command.
        Scheduler.Schedule(Schedulers.MainScheduler, () =>
        {
            Observable
                .Merge(
                    RegisterButton.Events().Click.ToSignal(),
                    PasswordConfirmInput.EditorActionObservable(ImeAction.Done))
                .InvokeCommand(ViewModel!.HandleRegisterButtonTapCommand)
                .DisposeWith(disposables);

            // Login is triggered by the button or by Done on the password field; in registration
            // mode the password field's IME action is switched to Next, so this Done route fits
            // login mode.
            Observable
                .Merge(
                    LoginButton.Events().Click.ToSignal(),
                    PasswordInput.EditorActionObservable(ImeAction.Done))
                .InvokeCommand(ViewModel!.LoginUserCommand)
                .DisposeWith(disposables);

            this.BindCommand(
                    viewModel: ViewModel!,
                    propertyName: x => x.ResetPasswordCommand,
                    controlName: x => x.PasswordResetButton)
                .DisposeWith(disposables);
			
            // Each edit is pushed straight into the view model, so the commands and error flags
            // work on the current field contents.
            EmailInput.TextChangedObservable()
                .Subscribe(x => ViewModel!.Email = x)
                .DisposeWith(disposables);
			
            PasswordInput.TextChangedObservable()
                .Subscribe(x => ViewModel!.Password = x)
                .DisposeWith(disposables);
			
            PasswordConfirmInput.TextChangedObservable()
                .Subscribe(x => ViewModel!.PasswordConfirm = x)
                .DisposeWith(disposables);

            // BackSignals is handed to the view model rather than subscribed here, so it is not
            // added to the disposables.
            ViewModel.BackSignals = BackToLoginButton.Events().Click.ToSignal();
        });

        // Derived UI state is computed on the binding scheduler, and every stream switches back to
        // MainScheduler with ObserveOn before touching a view.
        Scheduler.Schedule(Schedulers.BindingScheduler, () =>
        {
            // CombineLatest needs a value from both sources, and WhereNotEmpty blocks empty
            // emails. So no email error shows until the email has been non-empty at least once.
            // For example, with ShowsEmailError true and the field empty nothing is emitted;
            // typing "a" then shows error_email_invalid, and a false flag clears it with null.
            this.WhenAnyValue(x => x.ViewModel!.ShowsEmailError)
                .CombineLatest(
                    this.WhenAnyValue(x => x.ViewModel!.Email).WhereNotEmpty(),
                    (x, _) => x)
                .Select(x => x ? (string?)Translations.error_email_invalid : null)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => EmailInputLayout.Error = x)
                .DisposeWith(disposables);

            // Same gating as the email error. The mismatch text waits until the confirm field has
            // held some text, so an untouched confirm field never shows an error.
            this.WhenAnyValue(x => x.ViewModel!.ShowsPasswordConfirmError)
                .CombineLatest(
                    this.WhenAnyValue(x => x.ViewModel!.PasswordConfirm).WhereNotEmpty(),
                    (x, _) => x)
                .Select(x => x ? (string?)Translations.error_password_not_match : null)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => PasswordConfirmInputLayout.Error = x)
                .DisposeWith(disposables);

            // Shows the toolbar's up arrow only when the view model allows going back.
            this.WhenAnyValue(x => x.ViewModel!.ShowsBackButton)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => SupportActionBar!.SetDisplayHomeAsUpEnabled(x))
                .DisposeWith(disposables);

            // A single flag picks the toolbar title and description text. When the flag is false,
            // the reset button is re-anchored under the login button. The flag is then mapped to a
            // visibility, false giving Gone, which shows or removes both the register button and
            // the back-to-login link.
            this.WhenAnyValue(x => x.ViewModel!.ShowsRegistrationButton)
                .ObserveOn(Schedulers.MainScheduler)
                .Do(x => SupportActionBar!.Title = x
                    ? Translations.button_text_login_and_register
                    : Translations.button_text_login)                
                .Do(x => DescriptionTextView.TextFormatted = x
                    ? Translations.register_description.ToHyperLinkFormattedText()
                    : Translations.login_description.ToHyperLinkFormattedText())
                .DoWhereIsFalse(SetPasswordResetButtonBelowLoginButton)
                .ToVisibility(ViewStates.Gone)
                .Do(x => RegisterButton.Visibility = x)
                .Do(x => BackToLoginButton.Visibility = x)
                .SubscribeSafe()
                .DisposeWith(disposables);

            // The visibility mapping happens before ObserveOn because it touches no view; only the
            // assignment needs the main thread.
            this.WhenAnyValue(x => x.ViewModel!.ShowsPasswordResetButton)
                .ToVisibility(ViewStates.Gone)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => PasswordResetButton.Visibility = x)
                .DisposeWith(disposables);

            // The first value is skipped, so attaching the view model does not animate; only later
            // changes of ShowsRegistrationForm swap the forms.
            this.WhenAnyValue(x => x.ViewModel!.ShowsRegistrationForm)
                .Skip(1)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(AnimateRegistrationForm)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel!.ShowsProgressIndicator)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(AnimateButtonProgress)
                .DisposeWith(disposables);

            // WhenAnyObservable follows whichever FinishViewSignals the current view model
            // exposes, and each signal closes the activity.
            this.WhenAnyObservable(x => x.ViewModel!.FinishViewSignals)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ => Finish())
                .DisposeWith(disposables);
        });
    }

    void SetPasswordResetButtonBelowLoginButton()
    {
        // The existing Below rule is removed before the new one is added, so the reset button ends
        // up anchored only under the login button; if there are no layout parameters, nothing
        // changes.
        var layoutParams = (RelativeLayout.LayoutParams?)PasswordResetButton.LayoutParameters;
        layoutParams?.RemoveRule(LayoutRules.Below);
        layoutParams?.AddRule(LayoutRules.Below, Resource.Id.loginButton);
    }

    void AnimateRegistrationForm(bool animateIn)
    {
        if (animateIn)
        {
            AnimateRegistrationFormIn();
        }
        else
        {
            AnimateRegistrationFormOut();
        }
    }

    /// <summary>
    /// Animates swap between login and register button. 
    /// </summary>
    void AnimateRegistrationFormIn()
    {
        DescriptionTextView.TextFormatted = Translations.register_description.ToHyperLinkFormattedText();
        LoginButton.Animate().Alpha(0f);
        // The register button slides up by the login button's height into the spot the fading
        // login button leaves; for example, with a height of 144 px it moves to TranslationY -144.
        RegisterButton.Animate().TranslationY(-LoginButton.Height);
        // In registration mode Next moves the keyboard to the confirm field instead of sending
        // Done, which would otherwise fire the login command.
        PasswordInput.ImeOptions = ImeAction.Next;
        // The confirm field is made visible before it fades in. AnimateRegistrationFormOut hides
        // it only after its fade-out ends, and uses Invisible so the field keeps its space.
        PasswordConfirmInputLayout.Animate().Alpha(1f)
            .WithStartAction(() => PasswordConfirmInputLayout.Visibility = ViewStates.Visible);
        PasswordResetButton.Animate().Alpha(0f);
        // Faded-out controls are also excluded from accessibility, keeping screen-reader focus in
        // step with what is shown.
        PasswordResetButton.SetIsAccessible(false);
        BackToLoginButton.SetIsAccessible(true);
    }

    /// <summary>
    /// Animates swap between register and login button.
    /// </summary>
    void AnimateRegistrationFormOut()
    {
        DescriptionTextView.TextFormatted = Translations.login_description.ToHyperLinkFormattedText();
        LoginButton.Animate().Alpha(1f);
        RegisterButton.Animate().TranslationY(0f);
        PasswordInput.ImeOptions = ImeAction.Done;
        PasswordConfirmInputLayout.Animate().Alpha(0f)
            .WithEndAction(() => PasswordConfirmInputLayout.Visibility = ViewStates.Invisible);
        PasswordResetButton.Animate().Alpha(1f);
        PasswordResetButton.SetIsAccessible(true);
        BackToLoginButton.SetIsAccessible(false);
    }
    
    void AnimateButtonProgress(bool isInProgress)
    {
        // The spinner goes on the button for the current mode: the register button while the
        // registration form shows, otherwise the login button.
        AnimateButtonProgress(ViewModel!.ShowsRegistrationForm ? RegisterButton : LoginButton, isInProgress);
    }

    static void AnimateButtonProgress(CircularProgressButton button, bool isInProgress)
    {
        if (isInProgress)
        {
            button.StartAnimation();
        }
        else
        {
            button.RevertAnimation();
        }
    }

    /// <summary>
    /// When IsLoginFirstEnabled is set the back press does nothing, so the user cannot leave
    /// without signing in. Otherwise it goes through OnBackPressedDispatcher on Android 13 (API 33)
    /// and later, and through the base handler on older versions.
    /// </summary>
    public override void OnBackPressed()
    {
        var repository = Locator.Current.GetService<IAppSettingsRepository>();
        if (!repository!.BrandingSettings.IsLoginFirstEnabled)
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                OnBackPressedDispatcher.OnBackPressed();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}

/*
 * Runs a voucher screen where the user types a code and redeems it through an IVoucherViewModel.
 * OnLoadView finds, labels and colors the widgets and sets the title. On attach, text edits and
 * the Redeem button or keyboard Done are fed into the view model on the main scheduler. Progress
 * and voucher details are watched on the binding scheduler. Each non-null VoucherDetails opens a
 * popup whose buttons either go to the reader or close this screen, and every subscription goes
 * into the disposables passed to OnViewModelAttached.
 */
using Android.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Google.Android.Material.TextField;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Services.Voucher;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Views;
using DorleVan.UI.Resources;
using ReactiveUI;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.UI.Android;

[Activity(Label = "VoucherActivity")]
public class VoucherActivity : ModalActivityBase<IVoucherViewModel>
{
    TextView DescriptionTextView { get; set; }
    EditText VoucherInput { get; set; }
    TextInputLayout VoucherInputLayout { get; set; }
    CircularProgressButton RedeemButton { get; set; }

    protected override int LayoutResId => Resource.Layout.activity_voucher;

    public VoucherActivity()
    {
    }

    public VoucherActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    protected override IVoucherViewModel? CreateViewModel()
    {
        // The perf scope covers only the view model's construction, since it is disposed on
        // return.
        using var perf = Logger.Perf($"Create {typeof(VoucherViewModel).FullName}");
        return new VoucherViewModel(
            openedFrom: OpenedFrom);
    }

    protected override void OnLoadView(CompositeDisposable disposables)
    {
        base.OnLoadView(disposables);
        InitViews();
        InitColors();
    }

    private void InitViews()
    {
        DescriptionTextView = FindViewById<TextView>(Resource.Id.descriptionTextView);
        // Unlike the sign-in screen, the description is fixed and set once here;
        // LinkMovementMethod on the next line makes its links tappable.
        DescriptionTextView.TextFormatted = Translations.description_text_voucher.ToHyperLinkFormattedText();
        DescriptionTextView.MovementMethod = LinkMovementMethod.Instance;
        VoucherInput = FindViewById<EditText>(Resource.Id.voucherInput);
        VoucherInputLayout = FindViewById<TextInputLayout>(Resource.Id.codeInputLayout);
        VoucherInputLayout.Hint = Translations.hint_voucher;
        RedeemButton = FindViewById<CircularProgressButton>(Resource.Id.redeemButton);
        RedeemButton.Text = Translations.button_text_send_voucher;
        SupportActionBar!.Title = Translations.button_text_voucher;
    }

    private void InitColors()
    {
        DescriptionTextView.SetTextColor(ColorsDictionary.KioskText);
        DescriptionTextView.SetLinkTextColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
        VoucherInput.ApplyBrandingColors();
        VoucherInputLayout.ApplyBrandingColors();
        RedeemButton.ApplyPrimaryColors();
    }

    protected override void OnViewModelAttached(CompositeDisposable disposables)
    {
        Scheduler.Schedule(Schedulers.MainScheduler, () =>
        {
            // Every edit updates VoucherCode, so the redeem command always sees the current text.
            VoucherInput.TextChangedObservable()
                .Subscribe(x => ViewModel!.VoucherCode = x)
                .DisposeWith(disposables);

            // Tapping Redeem and pressing Done on the code field both invoke the same redeem
            // command.
            Observable
                .Merge(
                    RedeemButton.Events().Click.ToSignal(),
                    VoucherInput.EditorActionObservable(ImeAction.Done))
                .InvokeCommand(ViewModel!.RedeemVoucherCommand)
                .DisposeWith(disposables);
        });

        Scheduler.Schedule(Schedulers.BindingScheduler, () =>
        {
            // Starts or reverts the spinner on the redeem button as the view model's progress flag
            // changes.
            this.WhenAnyValue(x => x.ViewModel!.ShowsProgressIndicator)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(AnimateSendButtonProgress)
                .DisposeWith(disposables);

            // Null details are filtered out, so clearing them shows nothing; each non-null value
            // opens a new popup.
            this.WhenAnyValue(x => x.ViewModel!.VoucherDetails)
                .WhereNotNull()
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => ShowVoucherDetails(x, disposables))
                .DisposeWith(disposables);
        });
    }

    private void AnimateSendButtonProgress(bool isInProgress)
    {
        if (isInProgress)
        {
            RedeemButton.StartAnimation();
        }
        else
        {
            RedeemButton.RevertAnimation();
        }
    }

    /// <summary>
    /// The popup's title is a blurred cover section when the details have a cover, otherwise a
    /// plain colored view. The button subscriptions are added to the activity's disposables, so
    /// they last as long as the activity's bindings rather than the popup.
    /// </summary>
    private void ShowVoucherDetails(VoucherDetails details, CompositeDisposable disposables)
    {
        var popupView = new PopupView(this);
        var detailsView = new VoucherDetailsView(this, details);
        View titleView = details.Cover != null ? CreateBlurredSectionView(details) : CreateEmptyTitleView();
        popupView.TitleView = titleView;
        popupView.ContentView = detailsView;
        popupView.Show();

        // close popup when user taps reader button and also redeem screen view

        detailsView.TapReaderButtonSignals
            .Do(_ => popupView.Dismiss())
            .InvokeCommand(ViewModel!.NavigateToReaderCommand)
            .DisposeWith(disposables);

        // The kiosk button dismisses the popup and then closes the voucher screen itself.
        detailsView.TapKioskButtonSignals
            .Do(_ => popupView.Dismiss())
            .Do(_ => Finish())
            .SubscribeSafe()
            .DisposeWith(disposables);
    }

    private BlurredImageSectionView CreateBlurredSectionView(VoucherDetails details)
    {
        var view = BlurredImageSectionView.Create(this, BlurredImageItem.From(details.Cover!));
        // The image inside the blurred section is given top padding from the value 48 passed
        // through ToDip with this context.
        view.SetImageTopPadding(48.ToDip(this));
        return view;
    }

    private View CreateEmptyTitleView()
    {
        var view = new View(this);
        // Used as the popup title when the details have no cover, filled with the kiosk header
        // background color.
        view.SetBackgroundColor(ColorsDictionary.KioskHeaderBackground);
        return view;
    }
}

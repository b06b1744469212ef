/*
 * Runs the Android screen where a user types a voucher code and redeems it. On load it finds the
 * input, description and redeem button, sets their translated texts, and then applies brand
 * colors. When the view model is attached, typed text is pushed into VoucherCode, and both a
 * button tap and the keyboard Done action run RedeemVoucherCommand. The view model's progress flag
 * drives the button animation, and each non-null VoucherDetails opens a popup. The popup's buttons
 * either navigate to the reader or close this activity. Every subscription is added to the
 * disposables passed in by the base class.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text.Method;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using BR.Com.Simplepass.Loading_button_lib.CustomViews;
using Google.Android.Material.TextField;
using FFImageLoading;
using FFImageLoading.Work;
using Genesis.Logging;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Voucher;
using DorleVan.UI.Bootstrap;
using DorleVan.UI.Droid.Source.Activities;
using DorleVan.UI.Droid.Source.Controls;
using DorleVan.UI.Droid.Source.Views;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TextChangedEventArgs = Android.Text.TextChangedEventArgs;
using Platform = Xamarin.Essentials.Platform;
using View = Android.Views.View;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "VoucherActivity")]
    public class VoucherActivity : ModalActivityBase<IVoucherViewModel>
    {
        /// <summary>
        /// Android creates activities through a parameterless constructor, so this one must stay
        /// even though it is empty.
        /// </summary>
        public VoucherActivity() { }
        
        /// <summary>
        /// The runtime uses this constructor when it wraps an existing Java instance.
        /// </summary>
        public VoucherActivity(System.IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        protected override IVoucherViewModel CreateViewModel()
        {
	        // The logger scope is disposed as the return leaves the using block, so it times only
	        // the view model's construction.
	        using (var performance = LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(VoucherViewModel).FullName))
	        {
		        return new VoucherViewModel(OpenedFrom);
	        }
        }

        #region Layout

        protected override void OnLoadView(CompositeDisposable disposables)
        {
	        base.OnLoadView(disposables);
	        
	        // InitViews must run first because InitColors dereferences the view properties that
	        // InitViews assigns.
	        InitViews();
	        InitColors();
        }

        private void InitViews()
        {
	        DescriptionTextView = FindViewById<TextView>(Resource.Id.activity_voucher_description_text_view);
	        DescriptionTextView.TextFormatted = Translations.description_text_voucher.ToHyperLinkFormattedText();
	        // Without LinkMovementMethod, the link spans in the formatted text would be drawn but
	        // would not respond to taps.
	        DescriptionTextView.MovementMethod = LinkMovementMethod.Instance;
	        
	        VoucherInput = FindViewById<EditText>(Resource.Id.voucher_input);

	        VoucherInputLayout = FindViewById<TextInputLayout>(Resource.Id.voucher_input_layout);
	        VoucherInputLayout.Hint = Translations.hint_voucher;
	        
	        RedeemButton = FindViewById<CircularProgressButton>(Resource.Id.voucher_redeem_button);
	        RedeemButton.Text = Translations.button_text_send_voucher;

	        SupportActionBar.Title = Translations.button_text_voucher;
        }
        
        private void InitColors()
        {
	        DescriptionTextView
			        .SetTextColor(ColorsDictionary.KioskText);
	        DescriptionTextView
			        .SetLinkTextColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
	        VoucherInput
			        .ApplyBrandingColors();
	        VoucherInputLayout
			        .ApplyBrandingColors();
	        RedeemButton
		        .ApplyPrimaryColors();
        }
        
        #endregion

        #region ViewModel

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
	        // These subscriptions touch Android views, so they are created on the main scheduler,
	        // and ViewModel is read when the action runs.
	        Schedulers.MainScheduler.Schedule(() =>
	        {
				VoucherInput
						.TextChangedObservable()
						.Subscribe(x => ViewModel.VoucherCode = x)
						.DisposeWith(disposables);
				
				// A button tap and the keyboard's Done action are merged into one stream, so both
				// trigger the same redeem command.
				Observable
						.Merge(
								RedeemButton.Events().Click.ToSignal(),
								VoucherInput.EditorActionObservable(Android.Views.InputMethods.ImeAction.Done)
						)
						.InvokeCommand(ViewModel.RedeemVoucherCommand)
						.DisposeWith(disposables);
	        });
	        
	        Schedulers.BindingScheduler.Schedule(() =>
	        {
		        // WhenAnyValue emits the current value first, so the button state is correct at
		        // attach time. ObserveOn moves later changes onto the main thread before the
		        // animation runs.
		        this
				        .WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
						.ObserveOn(Schedulers.MainScheduler)
				        .SubscribeSafe(AnimateSendButtonProgress)
				        .DisposeWith(disposables);
		        
		        this
				        .WhenAnyValue(x => x.ViewModel.VoucherDetails)
				        .WhereNotNull()
						.ObserveOn(Schedulers.MainScheduler)
				        .SubscribeSafe(x => ShowVoucherDetails(x, disposables))
						.DisposeWith(disposables);
	        });
        }

        private void AnimateSendButtonProgress(bool isInProgress)
        {
	        // True switches the button to its loading spinner, and false restores the normal
	        // button.
	        if (isInProgress)
	        {
		        RedeemButton.StartAnimation();
	        }
	        else
	        {
		        RedeemButton.RevertAnimation();
	        }
        }

        private void ShowVoucherDetails(VoucherDetails details, CompositeDisposable disposables)
        {
	        var xamarinView = new PopupView(this);
	        var detailsView = new VoucherDetailsView(this, details);
	        // Without a cover image, a plain view in the header background color fills the popup's
	        // title area.
	        var titleView = details.Cover is null
			        ? CreateEmptyTitleView()
			        : CreateBlurredSectionView(details);
	        
	        xamarinView.TitleView = titleView;
	        xamarinView.ContentView = detailsView;
			xamarinView.Show();
			
			// Do runs before InvokeCommand, so the popup is dismissed before navigation to the
			// reader starts.
			detailsView.TapReaderButtonSignals
					.Do(_ => xamarinView.Dismiss())
					.InvokeCommand(ViewModel.NavigateToReaderCommand)
					.DisposeWith(disposables);
			
			// The kiosk button closes the popup and finishes this activity. SubscribeSafe is
			// called with no handler only to activate the chain.
			detailsView.TapKioskButtonSignals
					.Do(_ => xamarinView.Dismiss())
					.Do(_ => this.Finish())
					.SubscribeSafe()
					.DisposeWith(disposables);
        }
        
        private BlurredImageSectionView CreateBlurredSectionView(VoucherDetails details)
        {
	        var blurredImageSectionView = BlurredImageSectionView.Create(this, BlurredImageItem.From(details.Cover));
	        // The half-margin dimension is converted to pixels before it is used as the image's
	        // top padding.
	        var topPadding = Resources.GetDimensionPixelSize(Resource.Dimension.default_half_margin);
	        blurredImageSectionView.SetImageTopPadding(topPadding);
	        return blurredImageSectionView;
        }

        private View CreateEmptyTitleView()
        {
	        var actionbarView = new View(this);
	        actionbarView.SetBackgroundColor(ColorsDictionary.KioskHeaderBackground);
	        return actionbarView;
        }

        #endregion
        
        #region UI
		
        protected override int LayoutResId => Resource.Layout.activity_voucher;
        
        private TextView DescriptionTextView { get; set; }

        private EditText VoucherInput { get; set; }
        
        private TextInputLayout VoucherInputLayout { get; set; }

        private CircularProgressButton RedeemButton { get; set; }
        #endregion
        
    }
}

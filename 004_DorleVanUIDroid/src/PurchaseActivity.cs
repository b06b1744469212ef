/*
 * Builds the purchase screen, which offers a single product purchase, lists subscriptions that can
 * be bought and shows the ones already owned, split into store and voucher subscriptions. OnCreate
 * reads optional single-purchase metadata from the intent before the base setup runs, and
 * CreateViewModel passes it to the view model. OnLoadView then looks up the views, colours them
 * and removes whole sections from the container according to branding settings. Once the view
 * model is attached, its observables drive section visibility, loading spinners and the rows of
 * subscription buttons, and every subscription is owned by the shared disposables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using BR.Com.Simplepass.Loading_button_lib;
using FFImageLoading;
using Genesis.Logging;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Billing;
using DorleVan.Models.Settings;
using DorleVan.Models.Subscriptions;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms.Platform.Android;
using static DorleVan.UI.Utils.Schedulers;
using ColorExtensions = DorleVan.UI.Droid.ViewUtils.ColorExtensions;
using LayoutParams = Android.Widget.LinearLayout.LayoutParams;
using Color = Xamarin.Forms.Color;
using ImageSource = Xamarin.Forms.ImageSource;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "PurchaseActivity")]
    public partial class PurchaseActivity : ModalActivityBase<IPurchaseViewModel>
    {
        /// <summary>
        /// Intent extra key whose string value is parsed with PurchaseMetaData.FromJson; when it is
        /// absent the screen runs in subscription mode.
        /// </summary>
        public const string IntentKeySinglePurchaseMetaData = "intent_key_single_purchase_meta_data";

        private ViewGroup _container;
        private TextView _singlePurchaseSectionLabel;
        private TextView _singlePurchaseDisclaimerLabel;
        private TextView _purchasableSubscriptionsSectionLabel;
        private TextView _purchasedSubscriptionsSectionLabel;
        private TextView _purchasedStoreSubscriptionsSectionLabel;
        private TextView _purchasedVoucherSubscriptionsSectionLabel;
        private CustomViews.CircularProgressButton _singlePurchaseButton;
        private ProgressBar _purchasableSubscriptionsProgressIndicator;
        private ProgressBar _purchasedSubscriptionsProgressIndicator;
        private ViewGroup _purchasableSubscriptionsLayout;
        private ViewGroup _purchasedStoreSubscriptionsLayout;
        private ViewGroup _purchasedVoucherSubscriptionsLayout;
        private View _noPurchasedSubscriptionsView;
        private TextView _noPurchasedSubscriptionsLabel;
        private Button _manageSubscriptionsButton;
        private View _subscriptionsDisclaimerSectionLayout;
        private TextView _subscriptionsDisclaimerSectionLabel;
        private TextView _subscriptionsDisclaimerLabel;
        /// <summary>
        /// Stays null when the intent carries no metadata; the title, the section removal in
        /// ApplyAppSettings and the view model all branch on that.
        /// </summary>
        private PurchaseMetaData _singlePurchaseMetaData;
        private LayoutInflater _inflater;
        /// <summary>
        /// Display density used to turn dp values into pixels for the rows built in code, e.g. 8 dp
        /// at density 2.0 gives 16 px.
        /// </summary>
        private float _density;
        /// <summary>
        /// Resolved through the Splat locator when the activity instance is created, so the
        /// repository must already be registered by then.
        /// </summary>
        private readonly BrandingSettings _brandingSettings = Locator.Current.GetService<IAppSettingsRepository>().BrandingSettings;

        public PurchaseActivity()
        {
        }

        /// <summary>
        /// JNI handle constructor the Xamarin runtime uses when it wraps an existing Java instance
        /// of this activity.
        /// </summary>
        public PurchaseActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        #region Lifecycle

        protected override IPurchaseViewModel CreateViewModel()
        {
            // The using scope covers only the view model construction, so the perf entry measures
            // just that step.
            using (Genesis.Logging.LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(PurchaseViewModel).FullName}"))
                return new PurchaseViewModel(OpenedFrom, _singlePurchaseMetaData);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Read before base.OnCreate so the field is already set before any base setup runs;
            // CreateViewModel and the later view setup both read it.
            var metaDataJson = Intent.GetStringExtra(IntentKeySinglePurchaseMetaData);
            if (metaDataJson != null)
            {
                _singlePurchaseMetaData = PurchaseMetaData.FromJson(metaDataJson);
            }
            
            base.OnCreate(savedInstanceState);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // Base loading runs first; the lookups below assume the layout from LayoutResId is
            // already in place.
            base.OnLoadView(disposables);

            // The inflater and density are cached here because the subscription rows built later
            // in AddPurchasableSubscriptionButton need them.
            _inflater = LayoutInflater.From(this);
            _density = Resources.DisplayMetrics.Density;

            // Order matters: InitColors and ApplyAppSettings both use the view fields that
            // InitViews fills in.
            InitViews();
            InitColors();
            ApplyAppSettings();
        }

        private void InitViews()
        {
            // Metadata present means this is a single purchase, so the title says purchase;
            // otherwise it says subscription.
            SupportActionBar.Title = _singlePurchaseMetaData == null ? Translations.button_text_subscription : Translations.button_text_purchase;

            _container = FindViewById<ViewGroup>(Resource.Id.gridview_container);
            _singlePurchaseButton = FindViewById<CustomViews.CircularProgressButton>(Resource.Id.singlepurchasebutton);
            _noPurchasedSubscriptionsLabel = FindViewById<TextView>(Resource.Id.no_user_subscriptions);
            _noPurchasedSubscriptionsLabel.Text = Translations.no_user_subscriptions;

            _singlePurchaseSectionLabel = FindViewById<TextView>(Resource.Id.single_purchase_section_label);
            _singlePurchaseSectionLabel.Text = Translations.purchase_section_single;

            _singlePurchaseDisclaimerLabel = FindViewById<TextView>(Resource.Id.single_purchase_disclaimer_label);
            // The disclaimer is turned into formatted text with links, and LinkMovementMethod
            // makes those links tappable.
            _singlePurchaseDisclaimerLabel.TextFormatted = Translations.single_purchase_disclaimer.ToHyperLinkFormattedText();
            _singlePurchaseDisclaimerLabel.MovementMethod = LinkMovementMethod.Instance;

            _purchasableSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.subscriptions_section_label);
            _purchasableSubscriptionsSectionLabel.Text = Translations.purchase_section_purchasable_subscriptions;

            _purchasedSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchased_subscriptions_section_label);
            _purchasedSubscriptionsSectionLabel.Text = Translations.purchase_section_purchased_subscriptions;

            _purchasedStoreSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchased_store_subscriptions_section_label);
            _purchasedStoreSubscriptionsSectionLabel.Text = Translations.purchase_section_purchased_store_subscriptions;

            _purchasedVoucherSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchased_voucher_subscriptions_section_label);
            _purchasedVoucherSubscriptionsSectionLabel.Text = Translations.purchase_section_purchased_voucher_subscriptions;

            _purchasableSubscriptionsProgressIndicator = FindViewById<ProgressBar>(Resource.Id.subscriptions_progress_indicator);
            _purchasedSubscriptionsProgressIndicator = FindViewById<ProgressBar>(Resource.Id.purchased_subscriptions_progress_indicator);

            _purchasableSubscriptionsLayout = FindViewById<ViewGroup>(Resource.Id.subscriptions_layout);
            _purchasedStoreSubscriptionsLayout = FindViewById<TableLayout>(Resource.Id.purchased_store_subscriptions_layout);
            _purchasedVoucherSubscriptionsLayout = FindViewById<TableLayout>(Resource.Id.purchased_voucher_subscriptions_layout);
            _noPurchasedSubscriptionsView = FindViewById(Resource.Id.no_purchased_subscriptions_container);

            _manageSubscriptionsButton = FindViewById<Button>(Resource.Id.subscriptionsbutton);
            _manageSubscriptionsButton.Text = Translations.button_text_manage_subscriptions;

            _subscriptionsDisclaimerSectionLayout = FindViewById(Resource.Id.subscription_disclaimer);
            _subscriptionsDisclaimerSectionLabel = FindViewById<TextView>(Resource.Id.subscription_disclaimer_section_label);
            _subscriptionsDisclaimerSectionLabel.Text = Translations.purchase_section_disclaimer;
            // An empty translation hides the heading entirely (Gone), so no blank label takes up
            // space.
            _subscriptionsDisclaimerSectionLabel.Visibility = Translations.purchase_section_disclaimer.Any() ? ViewStates.Visible : ViewStates.Gone;

            _subscriptionsDisclaimerLabel = FindViewById<TextView>(Resource.Id.subscription_disclaimer_label);
            _subscriptionsDisclaimerLabel.TextFormatted = Translations.subscriptions_disclaimer.ToHyperLinkFormattedText();
            _subscriptionsDisclaimerLabel.MovementMethod = LinkMovementMethod.Instance;
            _subscriptionsDisclaimerLabel.Visibility = Translations.subscriptions_disclaimer.Any() ? ViewStates.Visible : ViewStates.Gone;
        }

        private void InitColors()
        {
            var textColor = ColorsDictionary.KioskText;
            var buttonPrimaryBackground = ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());

            _singlePurchaseButton.ApplyPrimaryColors();
            _noPurchasedSubscriptionsLabel.SetTextColor(textColor);
            _singlePurchaseSectionLabel.SetTextColor(textColor);
            _singlePurchaseDisclaimerLabel.SetTextColor(textColor);
            _singlePurchaseDisclaimerLabel.SetLinkTextColor(buttonPrimaryBackground);
            _purchasableSubscriptionsSectionLabel.SetTextColor(textColor);
            _purchasedSubscriptionsSectionLabel.SetTextColor(textColor);
            _purchasedStoreSubscriptionsSectionLabel.SetTextColor(textColor);
            _purchasedVoucherSubscriptionsSectionLabel.SetTextColor(textColor);
            _subscriptionsDisclaimerSectionLabel.SetTextColor(textColor);
            _subscriptionsDisclaimerLabel.SetTextColor(textColor);
            _subscriptionsDisclaimerLabel.SetLinkTextColor(buttonPrimaryBackground);

            _purchasableSubscriptionsProgressIndicator.IndeterminateTintList = buttonPrimaryBackground;
            _purchasedSubscriptionsProgressIndicator.IndeterminateTintList = buttonPrimaryBackground;
            _noPurchasedSubscriptionsView.BackgroundTintList = buttonPrimaryBackground;

            _manageSubscriptionsButton.ApplySecondaryColors();
        }

        private void ApplyAppSettings()
        {
            // True only when metadata exists and asks for a required single purchase; null
            // metadata gives false.
            var isFromModal = _singlePurchaseMetaData?.IsSinglePurchaseRequired ?? false;
            // The purchasable section is dropped when in-app subscription purchase is disabled or
            // the screen was opened for a required single purchase.
            if (!_brandingSettings.IsIapSubscriptionPurchaseEnabled || isFromModal)
            {
                // Views are removed from the container, not just hidden, but the fields keep their
                // references, so later bindings can still set properties on them without effect on
                // screen.
                _container.RemoveView(_purchasableSubscriptionsSectionLabel);
                _container.RemoveView(_purchasableSubscriptionsLayout);
                _container.RemoveView(_purchasableSubscriptionsProgressIndicator);
                ((LinearLayout.LayoutParams) _purchasedStoreSubscriptionsSectionLabel.LayoutParameters).TopMargin = 0;
                ((LinearLayout.LayoutParams) _purchasedVoucherSubscriptionsSectionLabel.LayoutParameters).TopMargin = 0;
            }

            // Every view of the owned-subscriptions section, including its spinner and empty-state
            // view, is removed when that view is disabled or the screen serves a required single
            // purchase.
            if (!_brandingSettings.IsActiveSubscriptionViewEnabled || isFromModal)
            {
                _container.RemoveView(_purchasedSubscriptionsSectionLabel);
                _container.RemoveView(_purchasedStoreSubscriptionsSectionLabel);
                _container.RemoveView(_purchasedVoucherSubscriptionsSectionLabel);
                _container.RemoveView(_purchasedStoreSubscriptionsLayout);
                _container.RemoveView(_purchasedVoucherSubscriptionsLayout);
                _container.RemoveView(_noPurchasedSubscriptionsView);
                _container.RemoveView(_purchasedSubscriptionsProgressIndicator);
            }

            // The manage button stays as long as at least one of the two features is enabled; e.g.
            // purchase off but owned view on keeps it. Only both off, or a required single
            // purchase, removes it.
            if ((!_brandingSettings.IsIapSubscriptionPurchaseEnabled && !_brandingSettings.IsActiveSubscriptionViewEnabled) || isFromModal)
            {
                _container.RemoveView(_manageSubscriptionsButton);
            }
        }

        #endregion

        #region Events

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Command bindings are scheduled on MainScheduler, while the observable subscriptions
            // below go through BindingScheduler.
            MainScheduler.Schedule(() =>
            {
                this.BindCommand(ViewModel, x => x.PurchaseSingleProductCommand, x => x._singlePurchaseButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.ManageSubscriptionsCommand, x => x._manageSubscriptionsButton).DisposeWith(disposables);
            });

            BindingScheduler.Schedule(() =>
            {
                // Every subscription is added to the shared disposables, so it ends when that set
                // is disposed.
                ViewModel.Loading.Subscribe(SetLoadingIndicatorVisibility).DisposeWith(disposables);
                ViewModel.PurchaseButtonText.Subscribe(x => _singlePurchaseButton.Text = x).DisposeWith(disposables);
                ViewModel.IsPurchasableSubscriptionsEmpty.Subscribe(x => _purchasableSubscriptionsLayout.Visibility = x ? ViewStates.Gone : ViewStates.Visible).DisposeWith(disposables);
                ViewModel.IsPurchasableSubscriptionsLoading.Subscribe(x => _purchasableSubscriptionsProgressIndicator.Visibility = x ? ViewStates.Visible : ViewStates.Gone).DisposeWith(disposables);
                ViewModel.IsPurchasedStoreSubscriptionsEmpty.Subscribe(x => _purchasedStoreSubscriptionsLayout.Visibility = x ? ViewStates.Gone : ViewStates.Visible).DisposeWith(disposables);
                ViewModel.IsPurchasedVoucherSubscriptionsEmpty.Subscribe(x => _purchasedVoucherSubscriptionsLayout.Visibility = x ? ViewStates.Gone : ViewStates.Visible).DisposeWith(disposables);
                ViewModel.IsPurchasedSubscriptionsLoading.Subscribe(x => _purchasedSubscriptionsProgressIndicator.Visibility = x ? ViewStates.Visible : ViewStates.Gone).DisposeWith(disposables);

                // Two subscriptions share this observable: the first clears the layout and the
                // second adds rows. The clearing one is registered first so that, when observers
                // are notified in registration order, old rows are removed before new ones appear.
                ViewModel.PurchasableSubscriptions.Subscribe(_ => _purchasableSubscriptionsLayout.RemoveAllViews()).DisposeWith(disposables);
                // Tap subscriptions for each new row go into the same activity-level disposables,
                // so they last until that set is disposed, not until the rows are cleared.
                ViewModel.PurchasableSubscriptions.Do(x => x.ForEach(y => AddPurchasableSubscriptionButton(y, disposables))).Subscribe().DisposeWith(disposables);

                // Store and voucher lists follow the same pattern: clear first, then add rows
                // through AddPurchasedSubscriptionButtons.
                ViewModel.PurchasedStoreSubscriptions.Subscribe(_ => _purchasedStoreSubscriptionsLayout.RemoveAllViews()).DisposeWith(disposables);
                ViewModel.PurchasedStoreSubscriptions.Do(AddPurchasedSubscriptionButtons).Subscribe().DisposeWith(disposables);
                ViewModel.PurchasedVoucherSubscriptions.Subscribe(_ => _purchasedVoucherSubscriptionsLayout.RemoveAllViews()).DisposeWith(disposables);
                ViewModel.PurchasedVoucherSubscriptions.Do(AddPurchasedSubscriptionButtons).Subscribe().DisposeWith(disposables);

                // The empty-state view appears only when the view model reports that all
                // subscription lists are empty.
                ViewModel.AllSubscriptionsEmpty.Subscribe(x => _noPurchasedSubscriptionsView.Visibility = x ? ViewStates.Visible : ViewStates.Gone).DisposeWith(disposables);
                ViewModel.AreSubscriptionsDisclaimerSectionsVisible.Subscribe(x => _subscriptionsDisclaimerSectionLayout.Visibility = x ? ViewStates.Visible : ViewStates.Gone).DisposeWith(disposables);

                // The single-purchase button, its heading and its disclaimer appear only when at
                // least one product is available; an empty product list hides them.
                ViewModel.Products.Subscribe(products => SetSinglePurchaseVisibility(products.Any())).DisposeWith(disposables);

                // The view model is disposed together with all the bindings above.
                disposables.Add(ViewModel);
            });
        }

        /// <summary>
        /// Heading and button always share one visibility state; the disclaimer gets its own rule
        /// in HandleSinglePurchaseDisclaimerVisibility.
        /// </summary>
        private void SetSinglePurchaseVisibility(bool shouldShow)
        {
            _singlePurchaseSectionLabel.Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
            _singlePurchaseButton.Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;

            HandleSinglePurchaseDisclaimerVisibility(shouldShow);
        }
        
        private void HandleSinglePurchaseDisclaimerVisibility(bool shouldShowSinglePurchaseButton)
        {
            // Text here is what InitViews set from the disclaimer translation. When it is empty
            // the label stays hidden whatever the products, and the button gets a bottom margin of
            // 32 instead.
            if (string.IsNullOrEmpty(_singlePurchaseDisclaimerLabel.Text))
            {
                _singlePurchaseDisclaimerLabel.Visibility = ViewStates.Gone;
                _singlePurchaseButton.SetMargins(bottom: 32);
            }
            else
                _singlePurchaseDisclaimerLabel.Visibility = shouldShowSinglePurchaseButton ? ViewStates.Visible : ViewStates.Gone;
        }

        private void AddPurchasedSubscriptionButtons(IList<PurchasedSubscription> subscriptions)
        {
            // The index marks the last entry, e.g. with three subscriptions only index 2 gets
            // isLastItem true; an empty list adds nothing.
            subscriptions.ForEach((i, x) => AddPurchasedSubscriptionButton(x, i == subscriptions.Count - 1));
        }

        private void AddPurchasableSubscriptionButton(PurchasableSubscription subscription, CompositeDisposable disposables)
        {
            // Row parameters: full width, height wrapping the content.
            var layoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Inflated with a null root, so the row gets its layout parameters only when AddView
            // attaches it below.
            var row = _inflater.Inflate(Resource.Layout.merge_subscription_button, null);

            var button = row.FindViewById<CustomViews.CircularProgressButton>(Resource.Id.subscription_button);
            var detailsIcon = row.FindViewById<Controls.IconView>(Resource.Id.subscription_details_icon);
            var subscriptionTitle = row.FindViewById<TextView>(Resource.Id.subscriptiontitle);
            var textColor = ColorsDictionary.KioskText;

            // Invisible rather than Gone keeps the icon's space, so rows without categories keep
            // the same alignment as rows that have the details icon.
            detailsIcon.Visibility = subscription.SubscriptionType.CategoryIds.Any() ? ViewStates.Visible : ViewStates.Invisible;
            detailsIcon.ImageTintList = ColorSelectors.DialogHeaderIcon;
            detailsIcon.SetAccessibilityLabel(Translations.acc_label_subscription_info);

            subscriptionTitle.Text = subscription.SubscriptionType.Title;
            subscriptionTitle.SetTextColor(textColor);
            // The title is hidden from accessibility because the button's label below already
            // reads title and price together, e.g. "Title, price".
            subscriptionTitle.SetIsAccessible(false);

            // Each row gets a top margin of 8 dp converted with the cached density.
            layoutParameters.SetMargins(0, (int) (8 * _density), 0, 0);

            button.Text = subscription.LocalizedPrice;
            button.ApplySecondaryColors();
            button.SetAccessibilityLabel(subscriptionTitle.Text + ", " + button.Text);
            button.SetAccessibilityHint(Translations.acc_hint_purchase);

            // Both tap handlers return subscriptions that are tied to the activity-wide
            // disposables.
            HandlePurchaseSubscriptionTap(button, subscription).DisposeWith(disposables);
            HandleSubscriptionDetailsTap(detailsIcon, subscription).DisposeWith(disposables);
            
            _purchasableSubscriptionsLayout.AddView(row, layoutParameters);
        }

        private IDisposable HandlePurchaseSubscriptionTap(CustomViews.CircularProgressButton button, PurchasableSubscription subscription)
        {
            // Each click starts the button animation and then calls PurchaseSubscription through
            // SelectMany, so repeated taps can each start a purchase.
            return button.Events().Click
                .Do(_ => button.StartAnimation())
                .SelectMany(_ => ViewModel.PurchaseSubscription(subscription.SubscriptionType))
                .Do(_ => button.RevertAnimation())
                .SubscribeSafe();
        }

        private IDisposable HandleSubscriptionDetailsTap(View icon, PurchasableSubscription subscription)
        {
            // A tap on the info icon opens the details popup for this subscription.
            return icon.Events().Click
                .SubscribeSafe(_ => ShowSubscriptionDetails(subscription));
        }

        private void ShowSubscriptionDetails(PurchasableSubscription subscription)
        {
            // The popup shows the subscription title as its heading and a details view built in
            // modal mode.
            new Source.Views.PopupView(this)
            {
                Title = subscription.SubscriptionType.Title,
                ContentView = new Source.Views.SubscriptionDetailsView(this, subscription.SubscriptionType, isModal: true)
            }.Show();
        }

        private void HandlePurchasedSubscriptionLabelVisibilities(IList<PurchasedSubscription> subscriptions)
        {
            // A purchased subscription counts as a store subscription when it has an in-app
            // product id, and as a voucher subscription when that id is null; a list can contain
            // both kinds.
            var hasStoreSubscriptions = subscriptions.Any(x => x.IapProductId != null);
            var hasVoucherSubscriptions = subscriptions.Any(x => x.IapProductId == null);

            _purchasedSubscriptionsSectionLabel.Visibility = subscriptions.Any() ? ViewStates.Gone : ViewStates.Visible;
            _purchasedStoreSubscriptionsSectionLabel.Visibility = hasStoreSubscriptions ? ViewStates.Visible : ViewStates.Gone;
            _purchasedVoucherSubscriptionsSectionLabel.Visibility = hasVoucherSubscriptions ? ViewStates.Visible : ViewStates.Gone;
            
            // When only voucher subscriptions exist and in-app purchase is enabled, the voucher
            // heading gets 32 dp of top padding.
            if (!hasStoreSubscriptions && hasVoucherSubscriptions && _brandingSettings.IsIapSubscriptionPurchaseEnabled)
            {
                _purchasedVoucherSubscriptionsSectionLabel.SetPaddingTop((int) (32 * _density));
            }
        }

        private void SetMarginToRow(View row, bool isLastItem)
        {
            // Every row except the last gets a bottom gap of 20 dp, e.g. 60 px at density 3.0; the
            // last row gets 0 so the table ends flush.
            var rowBottomMargin = isLastItem ? 0 : (int) (20 * _density);
            // TableLayout parameters are used because purchased rows live in the TableLayout
            // containers found in InitViews.
            var layoutParameters = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParameters.SetMargins(0, 0, 0, rowBottomMargin);
            row.LayoutParameters = layoutParameters;
        }

        #endregion

        /// <summary>
        /// Layout resource the base class loads; every FindViewById in InitViews expects its ids to
        /// be in it.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.activity_purchase_subscription;
    }
}

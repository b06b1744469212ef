/*
 * Builds a purchase screen offering either one single product or in-app subscriptions, plus lists
 * of subscriptions the user already holds. An optional JSON intent extra is parsed into purchase
 * metadata before base setup runs; it is then handed to the view model and steers which sections
 * exist. OnLoadView finds the views, colours them and removes sections disabled by branding
 * settings or by a mandatory single purchase. OnViewModelAttached binds commands on the main
 * scheduler and subscribes to view-model properties on the binding scheduler, moving every view
 * change back to the main scheduler. All subscriptions go into the supplied CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Genesis.Logging;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.Utils;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Views;
using DorleVan.UI.Resources;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android
{
    [Activity(Label = nameof(PurchaseActivity))]
    public partial class PurchaseActivity : ModalActivityBase<IPurchaseViewModel>
    {
        /// <summary>
        /// Intent extra key whose value is purchase metadata serialized as JSON and read back in
        /// OnCreate.
        /// </summary>
        public const string IntentKeySinglePurchaseMetaData = "intent_key_single_purchase_meta_data";

        ViewGroup _container;
        TextView _singlePurchaseSectionLabel;
        TextView _singlePurchaseDisclaimerLabel;
        TextView _purchasableSubscriptionsSectionLabel;
        TextView _purchasedSubscriptionsSectionLabel;
        TextView _purchasedStoreSubscriptionsSectionLabel;
        TextView _purchasedVoucherSubscriptionsSectionLabel;
        CircularProgressButton _singlePurchaseButton;
        ProgressBar _purchasableSubscriptionsProgressIndicator;
        ProgressBar _purchasedSubscriptionsProgressIndicator;
        ViewGroup _purchasableSubscriptionsLayout;
        ViewGroup _purchasedStoreSubscriptionsLayout;
        ViewGroup _purchasedVoucherSubscriptionsLayout;
        View _noPurchasedSubscriptionsView;
        TextView _noPurchasedSubscriptionsLabel;
        Button _manageSubscriptionsButton;
        View _subscriptionsDisclaimerSectionLayout;
        TextView _subscriptionsDisclaimerSectionLabel;
        TextView _subscriptionsDisclaimerLabel;

        /// <summary>
        /// Stays null when the intent carries no metadata extra; null means the screen is in
        /// subscription mode rather than single-purchase mode.
        /// </summary>
        PurchaseMetaData _singlePurchaseMetaData;

        /// <summary>
        /// Resolved once when the activity is constructed, through the Splat service locator;
        /// ApplyAppSettings and the purchased-label logic both read it.
        /// </summary>
        readonly BrandingSettings _brandingSettings = Locator.Current.GetService<IAppSettingsRepository>().BrandingSettings;

        LayoutInflater _inflater;

        /// <summary>
        /// Screen density used to turn dp values into pixels, for example 8 dp at density 2.625
        /// gives 21 px.
        /// </summary>
        float _density;

        public PurchaseActivity() { }

        public PurchaseActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        protected override IPurchaseViewModel CreateViewModel()
        {
            using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(PurchaseViewModel).FullName}"))
            {
                // Passes the parsed single-purchase metadata, or null, to the view model, so the
                // field must already be filled when this runs.
                return new PurchaseViewModel(OpenedFrom, _singlePurchaseMetaData);
            }
        }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            // Parsed before base.OnCreate so the metadata field is set before any base-class setup
            // runs, since CreateViewModel and ApplyAppSettings read it.
            var singlePurchaseMetaData = Intent.GetStringExtra(IntentKeySinglePurchaseMetaData);

            if (singlePurchaseMetaData is not null)
            {
                _singlePurchaseMetaData = PurchaseMetaData.FromJson(singlePurchaseMetaData);
            }

            base.OnCreate(savedInstanceState);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            _inflater = LayoutInflater.From(this);

            _density = Resources.DisplayMetrics.Density;

            // Order matters: InitColors and ApplyAppSettings use the view fields that InitViews
            // assigns, and would hit null references if run first.
            InitViews();
            InitColors();
            ApplyAppSettings();
        }

        void InitViews()
        {
            // The title reflects the mode: no metadata shows the subscription title, otherwise the
            // purchase title.
            SupportActionBar.Title = _singlePurchaseMetaData == null ? Translations.button_text_subscription : Translations.button_text_purchase;

            _container = FindViewById<ViewGroup>(Resource.Id.container);

            _singlePurchaseButton = FindViewById<CircularProgressButton>(Resource.Id.single_purchase_button);

            _noPurchasedSubscriptionsLabel = FindViewById<TextView>(Resource.Id.no_purchased_subscriptions_label);
            _noPurchasedSubscriptionsLabel.Text = Translations.no_user_subscriptions;

            _singlePurchaseSectionLabel = FindViewById<TextView>(Resource.Id.single_purchase_section_label);
            _singlePurchaseSectionLabel.Text = Translations.purchase_section_single;

            _singlePurchaseDisclaimerLabel = FindViewById<TextView>(Resource.Id.single_purchase_disclaimer_label);
            // Disclaimer text is turned into formatted text with links, and LinkMovementMethod
            // makes those links tappable.
            _singlePurchaseDisclaimerLabel.TextFormatted = Translations.single_purchase_disclaimer.ToHyperLinkFormattedText();
            _singlePurchaseDisclaimerLabel.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;

            _purchasableSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchasable_subscriptions_section_label);
            _purchasableSubscriptionsSectionLabel.Text = Translations.purchase_section_purchasable_subscriptions;

            _purchasedSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchased_subscriptions_section_label);
            _purchasedSubscriptionsSectionLabel.Text = Translations.purchase_section_purchased_subscriptions;

            _purchasedStoreSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchased_store_subscriptions_section_label);
            _purchasedStoreSubscriptionsSectionLabel.Text = Translations.purchase_section_purchased_store_subscriptions;

            _purchasedVoucherSubscriptionsSectionLabel = FindViewById<TextView>(Resource.Id.purchased_voucher_subscriptions_section_label);
            _purchasedVoucherSubscriptionsSectionLabel.Text = Translations.purchase_section_purchased_voucher_subscriptions;

            _purchasableSubscriptionsProgressIndicator = FindViewById<ProgressBar>(Resource.Id.purchasable_subscriptions_progress_indicator);
            _purchasedSubscriptionsProgressIndicator = FindViewById<ProgressBar>(Resource.Id.purchased_subscriptions_progress_indicator);

            _purchasableSubscriptionsLayout = FindViewById<ViewGroup>(Resource.Id.purchasable_subscriptions_layout);
            // These two are looked up as TableLayout but stored as ViewGroup; rows are added to
            // them later.
            _purchasedStoreSubscriptionsLayout = FindViewById<TableLayout>(Resource.Id.purchased_store_subscriptions_layout);
            _purchasedVoucherSubscriptionsLayout = FindViewById<TableLayout>(Resource.Id.purchased_voucher_subscriptions_layout);

            _noPurchasedSubscriptionsView = FindViewById(Resource.Id.no_purchased_subscriptions_view);

            _manageSubscriptionsButton = FindViewById<Button>(Resource.Id.manage_subscriptions_button_purchased);
            _manageSubscriptionsButton.Text = Translations.button_text_manage_subscriptions;

            _subscriptionsDisclaimerSectionLayout = FindViewById(Resource.Id.subscriptions_disclaimer_section_layout);
            _subscriptionsDisclaimerSectionLabel = FindViewById<TextView>(Resource.Id.subscriptions_disclaimer_section_label);
            _subscriptionsDisclaimerSectionLabel.Text = Translations.purchase_section_disclaimer;
            // Any() over a string checks for at least one character, so an empty translation hides
            // the label entirely.
            _subscriptionsDisclaimerSectionLabel.Visibility = Translations.purchase_section_disclaimer.Any() ? ViewStates.Visible : ViewStates.Gone;

            _subscriptionsDisclaimerLabel = FindViewById<TextView>(Resource.Id.subscriptions_disclaimer_label);
            _subscriptionsDisclaimerLabel.TextFormatted = Translations.subscriptions_disclaimer.ToHyperLinkFormattedText();
            _subscriptionsDisclaimerLabel.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;
            // Same rule as the section label: an empty disclaimer translation hides the label.
            _subscriptionsDisclaimerLabel.Visibility = Translations.subscriptions_disclaimer.Any() ? ViewStates.Visible : ViewStates.Gone;
        }

        void InitColors()
        {
            var textColor = ColorsDictionary.KioskText;
            // The primary button background colour doubles as the tint for links, progress
            // spinners and the no-subscriptions background.
            var linkTextColor = global::Android.Content.Res.ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());

            _singlePurchaseButton.ApplyPrimaryColors();

            _noPurchasedSubscriptionsLabel.SetTextColor(textColor);

            _singlePurchaseSectionLabel.SetTextColor(textColor);
            _singlePurchaseDisclaimerLabel.SetTextColor(textColor);
            _singlePurchaseDisclaimerLabel.SetLinkTextColor(linkTextColor);

            _purchasableSubscriptionsSectionLabel.SetTextColor(textColor);

            _purchasedSubscriptionsSectionLabel.SetTextColor(textColor);
            _purchasedStoreSubscriptionsSectionLabel.SetTextColor(textColor);
            _purchasedVoucherSubscriptionsSectionLabel.SetTextColor(textColor);

            _subscriptionsDisclaimerSectionLabel.SetTextColor(textColor);
            _subscriptionsDisclaimerLabel.SetTextColor(textColor);
            _subscriptionsDisclaimerLabel.SetLinkTextColor(linkTextColor);
            _purchasableSubscriptionsProgressIndicator.IndeterminateTintList = linkTextColor;
            _purchasedSubscriptionsProgressIndicator.IndeterminateTintList = linkTextColor;

            _noPurchasedSubscriptionsView.BackgroundTintList = linkTextColor;

            _manageSubscriptionsButton.ApplySecondaryColors();
        }

        void ApplyAppSettings()
        {
            // A missing metadata object counts as "not mandatory", so subscription mode never
            // takes this path.
            var singlePurchaseMandatory = _singlePurchaseMetaData?.IsSinglePurchaseRequired ?? false;

            // subscription purchases disabled
            if (!_brandingSettings.IsIapSubscriptionPurchaseEnabled || singlePurchaseMandatory)
            {
                // Views are removed from the container, not just hidden, so later visibility
                // bindings cannot bring these sections back.
                _container.RemoveView(_purchasableSubscriptionsSectionLabel);
                _container.RemoveView(_purchasableSubscriptionsLayout);
                _container.RemoveView(_purchasableSubscriptionsProgressIndicator);

                (_purchasedStoreSubscriptionsSectionLabel.LayoutParameters as LinearLayout.LayoutParams).TopMargin = 0;
                (_purchasedVoucherSubscriptionsSectionLabel.LayoutParameters as LinearLayout.LayoutParams).TopMargin = 0;
            }

            // show active subscriptions disabled
            if (!_brandingSettings.IsActiveSubscriptionViewEnabled || singlePurchaseMandatory)
            {
                // Removes the whole purchased-subscriptions area, including its progress spinner
                // and the empty-state view.
                _container.RemoveView(_purchasedSubscriptionsSectionLabel);
                _container.RemoveView(_purchasedStoreSubscriptionsSectionLabel);
                _container.RemoveView(_purchasedVoucherSubscriptionsSectionLabel);
                _container.RemoveView(_purchasedStoreSubscriptionsLayout);
                _container.RemoveView(_purchasedVoucherSubscriptionsLayout);
                _container.RemoveView(_noPurchasedSubscriptionsView);
                _container.RemoveView(_purchasedSubscriptionsProgressIndicator);
            }

            // subscription purchases disabled and show active subscriptions disabled
            if ((!_brandingSettings.IsIapSubscriptionPurchaseEnabled && !_brandingSettings.IsActiveSubscriptionViewEnabled) || singlePurchaseMandatory)
            {
                _container.RemoveView(_manageSubscriptionsButton);
            }
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Command bindings are set up on the main scheduler because they touch the buttons
            // directly.
            Schedulers.MainScheduler.Schedule(() =>
            {
                this.BindCommand(ViewModel, x => x.PurchaseSingleProductCommand, x => x._singlePurchaseButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, x => x.ManageSubscriptionsCommand, x => x._manageSubscriptionsButton).DisposeWith(disposables);
            });

            Schedulers.BindingScheduler.Schedule(() =>
            {
                // Each property subscription below is created on the binding scheduler and moved
                // to the main scheduler with ObserveOn before any view is touched.
                this.WhenAnyValue(x => x.ViewModel.ShowsSinglePurchaseButton)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetSinglePurchaseVisibility)
                    .DisposeWith(disposables);

                // Ties the single-purchase button's progress animation to the command's execution
                // state: start while running, revert when done.
                this.WhenAnyObservable(x => x.ViewModel.PurchaseSingleProductCommand.IsExecuting)
                    .ObserveOn(Schedulers.MainScheduler)
                    .DoWhereIsTrue(_singlePurchaseButton.StartAnimation)
                    .DoWhereIsFalse(_singlePurchaseButton.RevertAnimation)
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SingleProductPrice)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => _singlePurchaseButton.Text = x)
                    .DisposeWith(disposables);

                // The list and its spinner are mutually exclusive; true shows the spinner and
                // hides the list.
                this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicatorPurchasables)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => _purchasableSubscriptionsLayout.Visibility = x ? ViewStates.Gone : ViewStates.Visible)
                    .Do(x => _purchasableSubscriptionsProgressIndicator.Visibility = x ? ViewStates.Visible : ViewStates.Gone)
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // One flag drives both purchased lists and the shared spinner, so the store and
                // voucher lists load and reveal together.
                this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicatorPurchased)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => _purchasedStoreSubscriptionsLayout.Visibility = x ? ViewStates.Gone : ViewStates.Visible)
                    .Do(x => _purchasedVoucherSubscriptionsLayout.Visibility = x ? ViewStates.Gone : ViewStates.Visible)
                    .Do(x => _purchasedSubscriptionsProgressIndicator.Visibility = x ? ViewStates.Visible : ViewStates.Gone)
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // Null lists are skipped, and the distinct operator drops lists it treats as
                // unchanged. Otherwise the layout is cleared before the buttons are re-added, so
                // each update rebuilds the list instead of appending to it.
                this.WhenAnyValue(x => x.ViewModel.PurchasableSubscriptions)
                    .WhereNotNull()
                    .DistinctUntilChangedEnumerables()
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => _purchasableSubscriptionsLayout.RemoveAllViews())
                    .Iterate(x => AddPurchasableSubscriptionButton(x, disposables))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // The list is materialized with ToList so the visibility handler and the button
                // builder both read the same items and Count.
                this.WhenAnyValue(x => x.ViewModel.PurchasedSubscriptions)
                    .WhereNotNull()
                    .DistinctUntilChangedEnumerables()
                    .Select(x => x.ToList())
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => _purchasedStoreSubscriptionsLayout.RemoveAllViews())
                    .Do(x => _purchasedVoucherSubscriptionsLayout.RemoveAllViews())
                    .Do(HandlePurchasedSubscriptionLabelVisibilities)
                    .SubscribeSafe(AddPurchasedSubscriptionButtons)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsNoPurchasedSubscriptionsView)
                    .ToVisibility(ViewStates.Gone)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => _noPurchasedSubscriptionsView.Visibility = x)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsSubscriptionsDisclaimer)
                    .ToVisibility(ViewStates.Gone)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => _subscriptionsDisclaimerSectionLayout.Visibility = x)
                    .DisposeWith(disposables);
            });
        }

        void SetSinglePurchaseVisibility(bool shouldShow)
        {
            // The section label and the button always share one visibility.
            _singlePurchaseSectionLabel.Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
            _singlePurchaseButton.Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;

            HandleSinglePurchaseDisclaimerVisibility(shouldShow);
        }

        void HandleSinglePurchaseDisclaimerVisibility(bool shouldShowSinglePurchaseButton)
        {
            // An empty disclaimer stays hidden whatever the flag says, and the button gets a
            // bottom margin of 32 to keep spacing below it.
            if (string.IsNullOrEmpty(_singlePurchaseDisclaimerLabel.Text))
            {
                _singlePurchaseDisclaimerLabel.Visibility = ViewStates.Gone;
                _singlePurchaseButton.SetMargins(bottom: 32);
                return;
            }

            _singlePurchaseDisclaimerLabel.Visibility = shouldShowSinglePurchaseButton ? ViewStates.Visible : ViewStates.Gone;
        }

        void AddPurchasedSubscriptionButtons(System.Collections.Generic.IList<PurchasedSubscription> subscriptions)
        {
            // Marks only the final item as last: with three subscriptions, indexes 0 and 1 pass
            // false and index 2 passes true.
            subscriptions.ForEach((i, x) => AddPurchasedSubscriptionButton(x, i == subscriptions.Count - 1));
        }

        void AddPurchasableSubscriptionButton(PurchasableSubscription subscription, CompositeDisposable disposables)
        {
            // The inflated cell is later added with these parameters: full width, content height
            // and a top margin.
            var cellParameter = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Inflated with a null root, so the cell's own layout parameters come from
            // cellParameter when it is added.
            var view = _inflater.Inflate(Resource.Layout.view_subscription, null);

            var subscriptionButton = view.FindViewById<CircularProgressButton>(Resource.Id.subscriptions_layout_button);
            var subscriptionDetailsButton = view.FindViewById<IconView>(Resource.Id.view_subscriptions_details_button);
            var subscriptionPackageText = view.FindViewById<TextView>(Resource.Id.view_subscription_details_text);

            var iconTintColor = ColorsDictionary.KioskText;

            // subscription details with icon that links to a detailed view start
            subscriptionDetailsButton.Visibility = subscription.SubscriptionType.CategoryIds.Any() ? ViewStates.Visible : ViewStates.Invisible;

            subscriptionDetailsButton.ImageTintList = ColorSelectors.DialogHeaderIcon;
            subscriptionDetailsButton.SetAccessibilityLabel(Translations.acc_label_subscription_info);

            subscriptionPackageText.Text = subscription.SubscriptionType.Title;
            subscriptionPackageText.SetTextColor(iconTintColor);
            // The title text is hidden from accessibility because the button's label repeats it.
            subscriptionPackageText.SetIsAccessible(false);

            // Top margin of 8 dp truncated to whole pixels, for example 8 × 1.5 = 12 px.
            cellParameter.SetMargins(0, (int)(8.0f * _density), 0, 0);

            // subscription purchase button start

            subscriptionButton.Text = subscription.LocalizedPrice;
            subscriptionButton.ApplySecondaryColors();
            // Screen readers hear the title and price as one label, for example "Title, price".
            subscriptionButton.SetAccessibilityLabel(subscriptionPackageText.Text + ", " + subscriptionButton.Text);
            subscriptionButton.SetAccessibilityHint(Translations.acc_hint_purchase);

            // Tap subscriptions are tied to the activity-wide disposables, so they are released
            // when that composite is disposed.
            HandlePurchaseSubscriptionTap(subscriptionButton, subscription).DisposeWith(disposables);
            HandleSubscriptionDetailsTap(subscriptionDetailsButton, subscription).DisposeWith(disposables);

            _purchasableSubscriptionsLayout.AddView(view, cellParameter);
        }

        IDisposable HandlePurchaseSubscriptionTap(CircularProgressButton button, PurchasableSubscription subscription)
        {
            // Each click starts the animation, then SelectMany starts a purchase for that
            // subscription type. Every result reverts the animation on the main thread. Repeated
            // taps each start their own purchase.
            return button.Events().Click
                .Do(_ => button.StartAnimation())
                .SelectMany(_ => ViewModel.PurchaseSubscription(subscription.SubscriptionType))
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ => button.RevertAnimation());
        }

        IDisposable HandleSubscriptionDetailsTap(View icon, PurchasableSubscription subscription)
        {
            // Opens the details popup on each tap of the info icon.
            return icon.Events().Click
                .SubscribeSafe(_ => ShowSubscriptionDetails(subscription));
        }

        void ShowSubscriptionDetails(PurchasableSubscription subscription)
        {
            // The popup shows the subscription type's title and a details view built from that
            // same type.
            var popupView = new PopupView(this)
            {
                Title = subscription.SubscriptionType.Title,
                ContentView = new SubscriptionDetailsView(this, subscription.SubscriptionType, true)
            };

            popupView.Show();
        }

        void HandlePurchasedSubscriptionLabelVisibilities(System.Collections.Generic.IList<PurchasedSubscription> subscriptions)
        {
            // Purchases with a store product id count as store subscriptions; those without one
            // count as voucher subscriptions. A list can contain both kinds.
            var hasStoreSubscriptions = subscriptions.Any(x => x.IapProductId != null);
            var hasVoucherSubscriptions = subscriptions.Any(x => x.IapProductId == null);

            _purchasedSubscriptionsSectionLabel.Visibility = subscriptions.Any() ? ViewStates.Gone : ViewStates.Visible;
            _purchasedStoreSubscriptionsSectionLabel.Visibility = hasStoreSubscriptions ? ViewStates.Visible : ViewStates.Gone;
            _purchasedVoucherSubscriptionsSectionLabel.Visibility = hasVoucherSubscriptions ? ViewStates.Visible : ViewStates.Gone;

            // When the voucher heading is the only one shown and subscription purchases are
            // enabled, it gets 32 dp of top padding, for example 32 × 3 = 96 px at density 3.
            if (!hasStoreSubscriptions && hasVoucherSubscriptions && _brandingSettings.IsIapSubscriptionPurchaseEnabled)
            {
                _purchasedVoucherSubscriptionsSectionLabel.SetPaddingTop((int)(32f * _density));
            }
        }

        /// <summary>
        /// Table rows get a bottom gap except the last, so the table does not end with extra space.
        /// </summary>
        void SetMarginToRow(View row, bool isLastItem)
        {
            // For a non-last row at density 1.5 this gives (int)(20 × 1.5) = 30 px; the last row
            // gets 0.
            var marginBottom = isLastItem ? 0 : (int)(20f * _density);

            var tableLayoutParameter = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            tableLayoutParameter.SetMargins(0, 0, 0, marginBottom);

            row.LayoutParameters = tableLayoutParameter;
        }

        /// <summary>
        /// Layout resource for the screen; every FindViewById call in InitViews looks up IDs
        /// defined in it.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.activity_purchase;
    }
}

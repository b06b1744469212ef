/*
 * Turns shared navigation requests into Android activity launches from the current activity. Each
 * target gets an Intent that carries its arguments as extras, mostly as JSON strings, and often
 * the launching view's identifier under IntentKeyOpenedFrom. Launches that need a reply use
 * StartActivityForResult with a request code. A callback registered for that code in a static
 * dictionary is run and removed when HandleActivityResult receives the code. Back navigation
 * dismisses activities one at a time until a target activity is on top.
 */
namespace DorleVan.UI.Android.Services.Navigation;

public sealed class NavigationService : NavigationServiceBase
{
    /// <summary>
    /// This is the extra key under which the launching view's identifier is stored. It is public so
    /// code outside this class can read it.
    /// </summary>
    public const string IntentKeyOpenedFrom = "intent_key_opened_from";

    /// <summary>
    /// The request codes tell apart which launch a result belongs to. RequestCodeNavigationItem is
    /// shared by every modal item launch, so a result with that code runs whatever callback is
    /// registered for it, whichever of those activities returned.
    /// </summary>
    private const int RequestCodeOpenReader = 1000;
    private const int RequestCodeOpenImageGallery = 1001;
    private const int RequestCodeNavigationItem = 1002;
    private const int RequestCodeSelectionModeChooseAction = 1003;

    private readonly ICurrentActivity _current;

    /// <summary>
    /// The field is static so the static HandleActivityResult can reach it. Each constructor call
    /// replaces it with an empty dictionary, which drops callbacks still pending from an earlier
    /// instance. Registering the same code again overwrites the earlier callback.
    /// </summary>
    private static IDictionary<int, Action<int>> _onResultActionDict;

    public NavigationService(
        ICurrentActivity current,
        IEmailService emailService,
        ILifecycleService lifecycleService,
        IUserInteractionService userInteractionService,
        IScheduler mainScheduler)
        : base(emailService, lifecycleService, userInteractionService, mainScheduler)
    {
        _current = current;
        _onResultActionDict = new Dictionary<int, Action<int>>();
    }

    protected override void NavigateToAccountViewOnPlatform()
    {
        var intent = GetBaseModalActivityIntent(typeof(AccountActivity));
        _current.Activity.StartActivityForResult(intent, RequestCodeNavigationItem);
    }

    protected override void NavigateToArticlesCarouselViewOnPlatform(int index, long categoryId = 0, params long[] articleIds)
    {
        var intent = new Intent(_current.Activity, typeof(ArticleCarouselActivity));
        intent.PutExtra("intent_key_index", index);
        intent.PutExtra("intent_key_category_id", categoryId);
        // Because articleIds is a params array, it is an empty array when no ids are given, and it
        // is sent as a JSON string.
        intent.PutExtra("intent_key_article_ids", articleIds.ToJsonString());
        _current.Activity.StartActivity(intent);
    }
        
    protected override void NavigateToContentFeedViewOnPlatform(Cover cover, string contentItemToken = null, bool animatesFlip = false)
    {
        var intent = new Intent(_current.Activity, typeof(ContentFeedActivity));
        intent.PutExtra("intent_key_animates_flip", animatesFlip);
        intent.PutExtra("intent_key_cover", cover.ToJson());
        intent.PutExtra("intent_key_content_item_token", contentItemToken);
        intent.PutExtra(IntentKeyOpenedFrom, GetOpenedFrom());
        _current.Activity.StartActivity(intent);

        // OverridePendingTransition is called right after StartActivity, so the fade animations
        // replace the default transition for this launch.
        if (animatesFlip)
        {
            _current.Activity.OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out);
        }
    }

    protected override void NavigateToContentsCarouselViewOnPlatform(ContentItem contentItem, bool asModal = false)
    {
        var intent = new Intent(_current.Activity, typeof(ContentsCarouselActivity));
        intent.PutExtra("intent_key_content_item", contentItem.ToJson());
        intent.PutExtra(IntentKeyOpenedFrom, GetOpenedFrom());
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToContentSummaryViewOnPlatform(string summary)
    {
        var intent = new Intent(_current.Activity, typeof(ContentSummaryViewActivity));
        intent.PutExtra("intent_key_summary", summary);
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToCoverDetailViewOnPlatform(Cover cover, EditionAuthorizeResponse authorization = null)
    {
        var intent = new Intent(_current.Activity, typeof(CoverDetailViewActivity));
        intent.PutExtra("intent_key_cover", cover.ToJson());
        // With no authorization, the extra is stored as null.
        intent.PutExtra("intent_key_authorization", authorization?.ToJson());
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToHelpViewOnPlatform()
    {
        var intent = GetBaseModalActivityIntent(typeof(HelpActivity));
        _current.Activity.StartActivityForResult(intent, RequestCodeNavigationItem);
    }

    protected override void NavigateToHelpOverlayCarouselViewOnPlatform()
    {
        var intent = new Intent(_current.Activity, typeof(HelpOverlayCarouselActivity));
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToHtmlWidgetViewOnPlatform(Widget widget)
    {
        var intent = new Intent(_current.Activity, typeof(HtmlWidgetActivity));
        intent.PutExtra("intent_key_widget", JsonConvert.SerializeObject(widget));
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToExternalLinksViewOnPlatform(string externalLinksCategory)
    {
        var intent = GetBaseModalActivityIntent(typeof(ExternalLinksActivity));
        intent.PutExtra("intent_key_external_links_category", externalLinksCategory);
        _current.Activity.StartActivityForResult(intent, RequestCodeNavigationItem);
    }

    /// <summary>
    /// This is the common base for modal launches: the destination plus the opener's identifier.
    /// </summary>
    private Intent GetBaseModalActivityIntent(Type destinationClassType)
    {
        var intent = new Intent(_current.Activity, destinationClassType);
        intent.PutExtra(IntentKeyOpenedFrom, GetOpenedFrom());

        return intent;
    }

    private string GetOpenedFrom()
    {
        return _current.Activity.GetViewIdentifier();
    }

    protected override void NavigateToImageGalleryOnPlatform(long editionId, Widget widget = null, Action<int> onResult = null)
    {
        var intent = new Intent(_current.Activity, typeof(ImageGalleryActivity));
        intent.PutExtra("intent_key_edition_id", editionId);
        intent.PutExtra("intent_key_widget", widget?.ToJsonString());
        // The callback is stored even when null. When the result arrives the entry is still
        // removed, and the null-conditional skips the call.
        _onResultActionDict[RequestCodeOpenImageGallery] = onResult;
        _current.Activity.StartActivityForResult(intent, RequestCodeOpenImageGallery);
    }

    protected override void NavigateToInternalBrowserOnPlatform(string url)
    {
        try
        {
            // Parsing, the color lookup and the tab launch are all inside the try, so any
            // exception becomes the default error snackbar and does not propagate.
            var uri = global::Android.Net.Uri.Parse(url);

            // One header color is used for the toolbar, the secondary toolbar and the navigation
            // bar.
            var customTabsColor = Resources.ColorsDictionary.KioskHeaderBackground.ToAndroid();
            var customTabsParams = new CustomTabColorSchemeParams.Builder()
                .SetToolbarColor(customTabsColor)
                .SetSecondaryToolbarColor(customTabsColor)
                .SetNavigationBarColor(customTabsColor)
                .Build();

            var customTabsIntent = new CustomTabsIntent.Builder()
                .SetDefaultColorSchemeParams(customTabsParams)
                .Build();

            customTabsIntent.LaunchUrl(_current.Activity, uri);
        }
        catch (Exception unexpectedError)
        {
            _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, unexpectedError);
        }
    }

    protected override void NavigateToInternalBrowserWithHtmlContentOnPlatform(string htmlContent, Action<int> onResult = null)
    {
        var intent = new Intent(_current.Activity, typeof(WebViewActivity));
        intent.PutExtra("intent_key_html_content", htmlContent);
        intent.PutExtra("intent_key_use_slide_transition", true);

        // This registers under the shared navigation-item code, which other modal launches also
        // use.
        _onResultActionDict[RequestCodeNavigationItem] = onResult;
        _current.Activity.StartActivityForResult(intent, RequestCodeNavigationItem);
    }

    protected override void NavigateToKioskFileDetailViewOnPlatform(KioskFile kioskFile)
    {
        var intent = new Intent(_current.Activity, typeof(KioskFileDetailViewActivity));
        intent.PutExtra("intent_key_kiosk_file", kioskFile.ToJson());
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToMainSearchViewOnPlatform()
    {
        _current.Activity.StartActivity(new Intent(_current.Activity, typeof(MainSearchActivity)));
    }

    protected override void NavigateToProductsViewOnPlatform()
    {
        var intent = new Intent(_current.Activity, typeof(ProductsActivity));
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToProductDetailViewOnPlatform(Product product)
    {
        var intent = new Intent(_current.Activity, typeof(ProductDetailViewActivity));
        intent.PutExtra("intent_key_product", product.ToJson());
        _current.Activity.StartActivity(intent);
    }

    private void LaunchNavigationActivity(Type destinationClassType)
    {
        var intent = GetBaseModalActivityIntent(destinationClassType);
        _current.Activity.StartActivityForResult(intent, RequestCodeNavigationItem);
    }

    protected override void NavigateToReaderOnPlatform(Cover cover, EditionAuthorizeResponse authorization = null, bool animatesFlip = false)
    {
        var intent = GetReaderIntent(_current.Activity, cover, authorization);
        intent.PutExtra("intent_key_animates_flip", animatesFlip);
        _current.Activity.StartActivityForResult(intent, RequestCodeOpenReader);

        if (animatesFlip)
        {
            _current.Activity.OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out);
        }
    }

    protected override void NavigateToSelectionModeChooseActionViewOnPlatform(IEnumerable<SelectionMode> selectionActions, Action<int> onResult)
    {
        var intent = new Intent(_current.Activity, typeof(SelectionModeChooseActionActivity));
        // Enum values are passed as an int array; two modes with values 0 and 2 give [0, 2].
        intent.PutExtra("intent_key_selection_actions", selectionActions.Select(x => (int)x).ToArray());
        _onResultActionDict[RequestCodeSelectionModeChooseAction] = onResult;
        _current.Activity.StartActivityForResult(intent, RequestCodeSelectionModeChooseAction);
    }

    private Intent GetReaderIntent(Context context, Cover cover, EditionAuthorizeResponse authorization = null)
    {
        var intent = new Intent(context, typeof(ReaderActivity));
        intent.PutExtra("intent_key_cover", cover.ToJson());
        intent.PutExtra("intent_key_authorization", authorization?.ToJson());
        intent.PutExtra(IntentKeyOpenedFrom, GetOpenedFrom());
        return intent;
    }

    protected override void NavigateToSettingsOnPlatform()
    {
        LaunchNavigationActivity(typeof(SettingsActivity));
    }

    protected override void NavigateToSignInViewOnPlatform()
    {
        LaunchNavigationActivity(typeof(SignInActivity));
    }

    protected override void NavigateToPurchaseViewOnPlatform(PurchaseMetaData singlePurchaseMetaData = null)
    {
        var intent = GetBaseModalActivityIntent(typeof(PurchaseActivity));
        intent.PutExtra("intent_key_single_purchase_meta_data", singlePurchaseMetaData?.ToJson());
        _current.Activity.StartActivityForResult(intent, RequestCodeNavigationItem);
    }

    protected override void NavigateToTextCarouselOnPlatform(Widget widget, string editionLanguage)
    {
        var intent = new Intent(_current.Activity, typeof(TextWidgetCarouselActivity));
        intent.PutExtra("intent_key_widget", widget.ToJsonString());
        intent.PutExtra("intent_key_edition_language", editionLanguage);
        _current.Activity.StartActivity(intent);
    }

    protected override void NavigateToVoucherViewOnPlatform()
    {
        LaunchNavigationActivity(typeof(VoucherActivity));
    }

    protected override async Task NavigateBackToKioskOnPlatformAsync()
    {
        // The top activity is dismissed repeatedly until MainActivity, MainSearchActivity or
        // CoverDetailViewActivity is current. Each dismissal is awaited so the current activity
        // can change before the next check.
        while (!(_current.Activity is MainActivity or MainSearchActivity or CoverDetailViewActivity))
        {
            await DismissViewOnPlatformAsync();
        }
    }

    protected override Task DismissViewOnPlatformAsync()
    {
        if (_current.Activity is IClosableView closableView)
        {
            // Activities that implement IClosableView close themselves, and their close task is
            // returned directly.
            return closableView.CloseViewAsync(true);
        }

        _current.Activity.Finish();
        // Other activities are finished, and the returned task waits for the animation_time_medium
        // resource in milliseconds; a value of 300 waits 300 ms.
        return Task.Delay(TimeSpan.FromMilliseconds(_current.Activity.Resources.GetInteger(Resource.Integer.animation_time_medium)));
    }

    protected override async Task NavigateBackToContentFeedViewOnPlatformAsync()
    {
        // Same loop as going back to the kiosk, but it stops at the first ContentFeedActivity.
        while (_current.Activity is not ContentFeedActivity)
        {
            await DismissViewOnPlatformAsync();
        }
    }

    public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
    {
        // Only codes with an entry are handled, and the result is passed as its int value. The
        // entry is removed after the call, so each registration runs once; if the callback throws,
        // the removal does not happen.
        if (_onResultActionDict.ContainsKey(requestCode))
        {
            _onResultActionDict[requestCode]?.Invoke((int)resultCode);
            _onResultActionDict.Remove(requestCode);
        }
    }
}

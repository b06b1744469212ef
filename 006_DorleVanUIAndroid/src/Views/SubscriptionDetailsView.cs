/*
 * Shows details for one subscription type in a WebView with a transparent background. The type
 * given to the constructor is stored and later passed to the view model the view creates. Whenever
 * the view model's category names HTML is not null, it is loaded below a translated description
 * heading. The handle constructor neither inflates the layout nor sets the web view or the type.
 */
#nullable disable

using DorleVan.Shared.Models.Subscriptions;
using WebViewExtensions = DorleVan.UI.Android.WebViewExtensions;
using Color = Android.Graphics.Color;

namespace DorleVan.UI.Android.Views;

public sealed class SubscriptionDetailsView : FrameLayoutBase<ISubscriptionDetailsViewModel>
{
    private readonly global::Android.Webkit.WebView _webView;
    private readonly SubscriptionType _subscriptionType;
    
    public SubscriptionDetailsView(nint handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }
    
    public SubscriptionDetailsView(Context context, SubscriptionType subscriptionType, bool autoCreateViewModel = true)
        : base(context, autoCreateViewModel)
    {
        // The layout must be inflated before FindViewById can return the web view.
        Inflate(context, Resource.Layout.view_subscription_details, this);
        _subscriptionType = subscriptionType;
        _webView = FindViewById<global::Android.Webkit.WebView>(Resource.Id.subscriptionDetails_webView);
        _webView.SetBackgroundColor(Color.Transparent);
    }

    protected override ISubscriptionDetailsViewModel CreateViewModel()
    {
        using (typeof(SubscriptionDetailsView).Perf())
        {
            return new SubscriptionDetailsViewModel(_subscriptionType);
        }
    }

    protected override void OnViewModelAttached(CompositeDisposable disposables)
    {
        Schedulers.BindingScheduler.Schedule(() =>
        {
            // Each non-null CategoryNamesHtml value replaces the whole page body. The body is an
            // h4 heading with the translated description, followed by the category names HTML
            // exactly as given.
            this.WhenAnyValue(x => x.ViewModel.CategoryNamesHtml)
                .WhereNotNull()
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => _webView.LoadHtmlBodyContent("<h4>" + Translations.subscription_details_description + "</h4>" + x))
                .DisposeWith(disposables);
        });
    }
}

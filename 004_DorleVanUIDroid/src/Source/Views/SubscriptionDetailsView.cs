/*
 * Shows the categories of a subscription type as HTML in a transparent web view. The type captured
 * in the constructor is passed to the view model when CreateViewModel runs. Once the view model is
 * attached, each non-null CategoryNamesHtml value reloads the web view with a translated heading
 * followed by that HTML.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using Genesis.Logging;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Subscriptions;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;

namespace DorleVan.UI.Droid.Source.Views
{
    public sealed class SubscriptionDetailsView : FrameLayoutBase<ISubscriptionDetailsViewModel>
    {
        private readonly WebView _webView;
        private readonly SubscriptionType _subscriptionType;

        /// <summary>
        /// This constructor inflates nothing and leaves the web view and the subscription type
        /// unset.
        /// </summary>
        public SubscriptionDetailsView(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public SubscriptionDetailsView(Context context, SubscriptionType subscriptionType, bool autoCreateViewModel = true) : base(context, autoCreateViewModel)
        {
            Inflate(context, Resource.Layout.view_subscription_details, this);

            _subscriptionType = subscriptionType;
            _webView = FindViewById<WebView>(Resource.Id.web_view);
            _webView.SetBackgroundColor(Color.Transparent);
        }

        protected override ISubscriptionDetailsViewModel CreateViewModel()
        {
            // The Perf scope wraps the view model construction and is disposed when the return
            // leaves the using block, so the measured time covers only the constructor.
            using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(SubscriptionDetailsView).FullName}"))
            {
                return new SubscriptionDetailsViewModel(_subscriptionType);
            }
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {
                // Each new value replaces the whole page. The h4 heading is prepended as raw
                // markup in front of the view model's HTML.
                this.WhenAnyValue(x => x.ViewModel.CategoryNamesHtml)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => _webView.LoadHtmlBodyContent($"<h4>{Translations.subscription_details_description}</h4>" + x))
                    .DisposeWith(disposables);
            });
        }
    }
}

/*
 * Shows the view model's HTML in a web view and keeps it in step with that view model. Each
 * binding context change installs the view model's URL interception predicate and hands it the web
 * view's interceptions as an observable. While the view is active, three subscriptions run on the
 * main scheduler: Source is pushed as HTML, TextZoom is applied once the page has loaded, and
 * ReloadWebViewSignals trigger reloads.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using DorleVan.Contracts.ViewModels;
using Xamarin.Essentials;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextWidgetView : ContentViewBase<ITextWidgetViewModel>
    {
        public TextWidgetView()
        {
            InitializeComponent();

            // The subscriptions made in OnDisposables are disposed when the view deactivates.
            this.WhenActivated(OnDisposables);
        }

        void SetHtmlText(string htmlText)
        {
            WebView.Source = new HtmlWebViewSource { Html = htmlText };
        }

        void ReloadWebView()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // for some reason HMTL content disappears after navigation on iOS,
                // therefore setting HTML content from scratch is needed
                SetHtmlText(string.Empty);
                SetHtmlText(ViewModel?.Source);
            }
            else
            {
                WebView.Reload();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Runs on every binding context change, so the interception hookup is redone for each
            // new view model.
            InitOpeningLinksInInternalBrowser();
        }

        void InitOpeningLinksInInternalBrowser()
        {
            WebView.ShouldInterceptFunc = ViewModel.ShouldInterceptUrlFunc;

            ViewModel.UrlInterceptions =
                Observable.FromEventPattern<Controls.EventArgs.UrlInterceptedEventArgs>(WebView, nameof(Controls.WebViewPro.UrlIntercepted))
                          .Select(x => x.EventArgs.UrlInterception);
        }

        void OnDisposables(CompositeDisposable disposables)
        {
            // CombineLatest holds the zoom until the first PageLoadFinished arrives, delayed 100
            // ms on iOS. A zoom of 120 set before loading is applied after the load. Later
            // positive zooms apply at once because the completed load event keeps its last value.
            this.WhenAnyValue(x => x.ViewModel.TextZoom)
                .WhereGreaterZero()
                .CombineLatest(
                    Observable.FromEventPattern(WebView, nameof(WebView.PageLoadFinished)).FirstAsync().Delay(TimeSpan.FromMilliseconds(DeviceInfo.Platform == DevicePlatform.iOS ? 100 : 0)),
                    (x, _) => x)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => WebView.TextZoom = x)
                .DisposeWith(disposables);

            // Null sources are skipped, so the last HTML stays shown.
            this.WhenAnyValue(x => x.ViewModel.Source)
                .WhereNotNull()
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(SetHtmlText)
                .DisposeWith(disposables);

            // WhenAnyObservable follows the current view model's signal stream, switching when the
            // view model changes.
            this.WhenAnyObservable(x => x.ViewModel.ReloadWebViewSignals)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ => ReloadWebView())
                .DisposeWith(disposables);
        }
    }
}

/*
 * Shows an article in a web view bound to an article view model. While the view is active, it
 * loads the model's source and applies the model's text zoom once the first page load ends. It
 * also adds a payment overlay when the model marks the article as a preview. When the binding
 * context changes, it gives the model hooks for URL interception and text-to-speech text.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Controls;
using DorleVan.UI.Utils;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    using static Schedulers;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleView : Base.ContentViewBase<IArticleViewModel>
    {
        public ArticleView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel.TextZoom)
                   .WhereGreaterZero()
                   .CombineLatest(WaitForPageLoadFinished(), (x, _) => x)
                   .ObserveOn(MainScheduler)
                   .Do(x => WebView.TextZoom = x)
                   .Do(_ => WebView.IsVisible = true)
                   .Do(_ => ProgressIndicator.IsRunning = false)
                   .SubscribeSafe()
                   .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Source)
                    .WhereNotEmpty()
                    .ObserveOn(MainScheduler)
                    .SubscribeSafe(x => WebView.Source = x)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.IsPreview)
                   .SkipWhereIsFalse()
                   .ObserveOn(MainScheduler)
                   .SubscribeSafe(x => HandlePreviewViewsVisibilityAsync(x).Ignore())
                   .DisposeWith(disposables);
            });
        }

        private IObservable<Unit> WaitForPageLoadFinished()
        {
            // A failed load also counts as finished. FirstAsync stops after the first event, so
            // later navigations emit nothing. The event names are resolved by reflection and must
            // exist on the web view.
            return Observable.Merge(
                    Observable.FromEventPattern(WebView, "PageLoadFinished"),
                    Observable.FromEventPattern(WebView, "PageLoadFailed")
                )
                .FirstAsync()
                .ToSignal();
        }

        private async Task HandlePreviewViewsVisibilityAsync(bool isPreview)
        {
            // An overlay already in the grid is reused, so repeated preview signals add no second
            // one.
            var view = (ArticlePaymentView)Grid.Children.FirstOrDefault(x => x is ArticlePaymentView);

            if (isPreview)
            {
                if (view == null)
                {
                    view = new ArticlePaymentView(ViewModel.Article);
                    Grid.Children.Add(view);
                }

                await view.ShowAsync();
            }
            else if (view != null)
            {
                // The overlay is removed from the grid only after its hide completes.
                await view.HideAsync();
                Grid.Children.Remove(view);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            InitUrlInterception();

            ViewModel.GetTTSTextAsyncFunc = GetTTSTextFromWebView;
        }

        private void InitUrlInterception()
        {
            // The view model decides which URLs the web view intercepts, and it receives each
            // intercepted URL through this stream.
            WebView.ShouldInterceptFunc = ViewModel.ShouldInterceptUrlFunc;
            ViewModel.UrlInterceptions =
                Observable.FromEventPattern<Controls.EventArgs.UrlInterceptedEventArgs>(WebView, "UrlIntercepted")
                          .Select(x => x.EventArgs.UrlInterception);
        }

        private async Task<string> GetTTSTextFromWebView()
        {
            // The rendered HTML passes through PrepareForTTS before it reaches the model.
            return (await WebView.GetInnerHtmlAsync()).PrepareForTTS();
        }
    }
}

/*
 * Shows one article in a carousel as a web view plus a preview panel with a title, preview text
 * and purchase, login and voucher buttons. When the view is activated, it connects the view model
 * and the web view in both directions. Back and forward availability flows up to the view model.
 * The URL, the text zoom, the button visibility and the back/forward commands flow down to the web
 * view. All of these subscriptions are disposed on deactivation. When the binding context changes,
 * the view model receives a function for reading the page HTML and a stream of intercepted URLs.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.UI.Controls.EventArgs;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using Xamarin.Forms;

namespace DorleVan.UI.Views
{
    public partial class ArticleCarouselItemView : ContentViewBase<IArticleViewModel>
    {
        public ArticleCarouselItemView()
        {
            InitializeComponent();
            InitTexts();

            this.WhenActivated(d =>
            {
                // The view model decides, one URL at a time, whether the web view intercepts it.
                WebView.ShouldInterceptFunc = x => ViewModel.ShouldHandleUrl(x);

                Observable
                    .FromEventPattern<CanGoBackEventArgs>(WebView, nameof(WebView.CanGoBackChanged))
                    .Select(x => x.EventArgs.CanGoBack)
                    .SubscribeSafe(x => ViewModel.CanGoBack = x)
                    .DisposeWith(d);

                Observable
                    .FromEventPattern<CanGoForwardEventArgs>(WebView, nameof(WebView.CanGoForwardChanged))
                    .Select(x => x.EventArgs.CanGoForward)
                    .SubscribeSafe(x => ViewModel.CanGoForward = x)
                    .DisposeWith(d);

                // The preview label fonts follow every zoom change at once. The web view's own
                // zoom waits for the first PageLoadFinished event, because CombineLatest holds
                // values until that single event arrives. After that it forwards the latest zoom
                // and every later one.
                this.WhenAnyValue(x => x.ViewModel.TextZoom)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(SetPreviewLabelFontSizes)
                    .CombineLatest(Observable.FromEventPattern(WebView, nameof(WebView.PageLoadFinished)).FirstAsync(), (x, _) => x)
                    .SubscribeSafe(x => WebView.TextZoom = x)
                    .DisposeWith(d);

                // Empty URLs are dropped, so the web view stays hidden until a real address
                // exists. It is made visible before the new source is assigned.
                this.WhenAnyValue(x => x.ViewModel.LocationUrl)
                    .WhereNotEmpty()
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(_ => WebView.IsVisible = true)
                    .SubscribeSafe(x => WebView.Source = x)
                    .DisposeWith(d);

                // Skip(1) drops the first IsExecuting value, so the initial state does not drive
                // the progress indicator.
                this.WhenAnyObservable(x => x.ViewModel.AuthorizeArticleCommand.IsExecuting)
                    .Skip(1)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => ProgressIndicator.IsVisible = x)
                    .DisposeWith(d);

                this.WhenAnyObservable(x => x.ViewModel.GoBackCommand)
                    .SubscribeSafe(_ => WebView.GoBack())
                    .DisposeWith(d);

                this.WhenAnyObservable(x => x.ViewModel.GoForwardCommand)
                    .SubscribeSafe(_ => WebView.GoForward())
                    .DisposeWith(d);

                this.WhenAnyValue(x => x.ViewModel.ButtonVisibilities)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(HandleButtonVisibilities)
                    .DisposeWith(d);

                // The show or hide animation runs detached: its task is passed to Ignore rather
                // than awaited.
                this.WhenAnyValue(x => x.ViewModel.IsPreview)
                    .SkipWhereIsFalse(1)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => HandlePreviewViewsVisibilityAsync(x).Ignore())
                    .DisposeWith(d);
            });
        }

        private void InitTexts()
        {
            PurchaseButton.Text = Strings.button_text_purchase;
            LoginButton.Text = Strings.button_text_login;
            VoucherButton.Text = Strings.button_text_voucher;

            PreviewTitleLabel.Text = Strings.article_preview_title;
        }

        private void SetPreviewLabelFontSizes(int textZoom)
        {
            // TextZoom is a percentage. A value of 100 keeps the base sizes, while 150 gives a
            // scale of 1.5, turning 16 and 18 into 24 and 27.
            var scale = textZoom / 100f;

            PreviewTitleLabel.FontSize = 16 * scale;
            ArticleTitleLabel.FontSize = 18 * scale;
            ArticlePreviewTextLabel.FontSize = 16 * scale;
        }

        /// <summary>
        /// Deconstruction is positional, so the tuple order must be purchase, login, voucher,
        /// whatever the element names say.
        /// </summary>
        private void HandleButtonVisibilities((bool buyButtonIsVisible, bool loginButtonIsVisible, bool voucherButtonIsVisible) tuple)
        {
            var (purchaseButtonIsVisible, loginButtonIsVisible, voucherButtonIsVisible) = tuple;

            PurchaseButton.IsVisible = purchaseButtonIsVisible;
            LoginButton.IsVisible = loginButtonIsVisible;
            VoucherButton.IsVisible = voucherButtonIsVisible;
        }

        private Task HandlePreviewViewsVisibilityAsync(bool isPreview)
            => isPreview
                   ? ShowPreviewViewsAsync()
                   : HidePreviewViewsAsync();

        private Task ShowPreviewViewsAsync()
        {
            // The panel first becomes visible shifted down by its own estimated height. It then
            // slides up to 0 over 300 ms while the preview content fades in.
            ButtonsLayout.TranslationY = GetButtonsLayoutTranslationY();
            ButtonsLayout.IsVisible = true;
            return Task.WhenAll(ButtonsLayout.TranslateTo(0d, 0d, 300, Easing.SinInOut),
                                PreviewContent.FadeTo(1d));
        }

        /// <summary>
        /// Each visible button is counted as 48 units high. For example, 3 visible buttons with
        /// spacing 8 and padding 16 top and bottom give 3*48 + 2*8 + 16 + 16 = 192.
        /// </summary>
        private double GetButtonsLayoutTranslationY()
        {
            var visibleButtonsCount = ButtonsLayout.Children.Count(x => x.IsVisible);
            return visibleButtonsCount * 48
                   + (visibleButtonsCount - 1) * ButtonsLayout.Spacing
                   + ButtonsLayout.Padding.Top
                   + ButtonsLayout.Padding.Bottom;
        }

        private async Task HidePreviewViewsAsync()
        {
            await Task.WhenAll(ButtonsLayout.TranslateTo(0d, GetButtonsLayoutTranslationY(), 300, Easing.SinInOut),
                               PreviewContent.FadeTo(0d));
            // The panel is hidden only after both animations finish, so the slide-out stays
            // visible while it plays.
            ButtonsLayout.IsVisible = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // This is reassigned on every binding context change, so each new view model gets a
            // function tied to this web view.
            ViewModel.GetInnerHtmlAsyncFunc = () => WebView.GetInnerHtmlAsync();

            // The view model gets a stream that attaches to the web view's UrlIntercepted event
            // only once it subscribes.
            ViewModel.UrlInterceptions = Observable
                .FromEventPattern<UrlInterceptedEventArgs>(WebView, "UrlIntercepted")
                .Select(x => x.EventArgs.UrlInterception);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // At widths of 800 or more, the image and its gradient get 32 units of side margin.
            // Narrower sizes leave the margin as it was, so it stays after the view shrinks.
            if (width >= 800d)
            {
                var padding = new Thickness(32, 0);
                PreviewImage.Margin = padding;
                PreviewImageGradient.Margin = padding;
            }
        }
    }
}

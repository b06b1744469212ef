/*
 * Shows an article preview above a sliding panel of purchase, login and voucher buttons. The
 * constructor builds its own view model and sets the fixed texts. On activation it follows the
 * view model's text zoom and button visibility and applies both on the main scheduler. ShowAsync
 * and HideAsync slide the panel in or out while fading the preview, with the slide distance taken
 * from whichever buttons are visible at call time.
 */
using FFImageLoading.Maui;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Views.Base;
using ReactiveUI;
using Schedulers = DorleVan.Shared.Utils.Schedulers;
using System.Linq;
using Microsoft.Maui.Layouts;

namespace DorleVan.Shared.Views
{
    public partial class ArticlePaymentView : ContentViewBase<IArticlePaymentViewModel>
    {
        public ArticlePaymentView(Article article)
        :base(null)
        {

            ViewModel = new ArticlePaymentViewModel(article);
            InitializeComponent();
            InitTexts();

            this.WhenActivated(disposables =>
            {
                // Subscriptions are made on the binding scheduler, and ObserveOn moves each
                // handler to the main scheduler because the handlers change UI controls.
                Scheduler.Schedule(Schedulers.BindingScheduler, () =>
                {
                    this.WhenAnyValue(x => x.ViewModel.TextZoom)
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(SetPreviewLabelFontSizes)
                        .DisposeWith(disposables);
                    this.WhenAnyValue(x => x.ViewModel.ButtonVisibilities)
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(HandleButtonVisibilities)
                        .DisposeWith(disposables);
                });
            });
        }

        private void InitTexts()
        {
            PurchaseButton.Text = Translations.button_text_purchase;
            LoginButton.Text = Translations.button_text_login;
            VoucherButton.Text = Translations.button_text_voucher;
            PreviewTitleLabel.Text = Translations.article_preview_title;
        }

        private void SetPreviewLabelFontSizes(int textZoom)
        {
            // The zoom is a percentage, and 100f keeps the division fractional: 125 gives 1.25, so
            // the sizes become 20, 22.5 and 20.
            var factor = textZoom / 100f;
            PreviewTitleLabel.FontSize = 16 * factor;
            ArticleTitleLabel.FontSize = 18 * factor;
            ArticlePreviewTextLabel.FontSize = 16 * factor;
        }

        private void HandleButtonVisibilities((bool purchase, bool login, bool voucher) tuple)
        {
            (bool purchase, bool login, bool voucher) = tuple;

            // Update visibility of buttons
            PurchaseButton.IsVisible = purchase;
            LoginButton.IsVisible = login;
            VoucherButton.IsVisible = voucher;
        }

        public Task ShowAsync()
        {
            // The panel starts pushed down by its own height so the translation to zero slides it
            // up into place.
            ButtonsLayout.TranslationY = GetButtonsLayoutTranslationY();
            ButtonsLayout.IsVisible = true;
            return Task.WhenAll(
                ButtonsLayout.TranslateTo(0, 0, 300, Easing.SinInOut),
                PreviewContent.FadeTo(1, 250)
                );
        }

        private double GetButtonsLayoutTranslationY()
        {
            // Each visible button counts as 48 tall: two buttons with spacing 8 and padding 10
            // above and below give 96 + 8 + 20 = 124.
            var visibleButtonCount = ButtonsLayout.Children.Cast<View>().Count(x => x.IsVisible);
            return (visibleButtonCount * 48) +
                   ((visibleButtonCount - 1) * ButtonsLayout.Spacing) + 
                   ButtonsLayout.Padding.Top + 
                   ButtonsLayout.Padding.Bottom;
        }

        public async Task HideAsync()
        {
            await Task.WhenAll(
                ButtonsLayout.TranslateTo(0, GetButtonsLayoutTranslationY(), 300, Easing.SinInOut),
                PreviewContent.FadeTo(0, 250)
            );
            // The panel is hidden only after both animations finish, so it stays on screen while
            // sliding away.
            ButtonsLayout.IsVisible = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // From 800 wide, the image and its gradient get 32 on the left and right and none
            // above or below. Narrower sizes leave the margins as they are.
            if (width >= 800)
            {
                var margin = new Thickness(32, 0.0);
                PreviewImage.Margin = margin;
                PreviewImageGradient.Margin = margin;
            }
        }
    }
}

/*
 * Shows an article preview with purchase, login and voucher buttons, sizing the preview labels
 * from the view model's text zoom and showing or hiding buttons from its visibility tuple. On
 * activation, both view-model properties are subscribed on the binding scheduler, applied on the
 * main scheduler, and disposed with the activation. ShowAsync and HideAsync slide the button panel
 * in or out by its estimated height while fading the preview content.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Articles;
using DorleVan.UI.Utils;
using DorleVan.ViewModels;
using ReactiveUI;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DorleVan.Localization.Translations;

namespace DorleVan.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArticlePaymentView
	{
		public ArticlePaymentView(Article article)
		{
			ViewModel = new ArticlePaymentViewModel(article, null, null, null, null, null);
			InitializeComponent();
			// Runs after InitializeComponent because the named controls exist only once it has
			// run.
			InitTexts();
			
			this.WhenActivated(disposables =>
			{
				Scheduler.Schedule(Schedulers.BindingScheduler, () =>
				{
					this
						.WhenAnyValue(x => x.ViewModel.TextZoom)
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(SetPreviewLabelFontSizes)
						.DisposeWith(disposables);
					
					this
						.WhenAnyValue(x => x.ViewModel.ButtonVisibilities)
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(HandleButtonVisibilities)
						.DisposeWith(disposables);
				});
			});
		}
		
		private void InitTexts()
		{
			PurchaseButton.Text = button_text_purchase;
			LoginButton.Text = button_text_login;
			VoucherButton.Text = button_text_voucher;
			PreviewTitleLabel.Text = article_preview_title;
		}

		private void SetPreviewLabelFontSizes(int textZoom)
		{
			// Zoom is a percentage: 125 gives a factor of 1.25, so the labels become 20, 22.5 and
			// 20.
			var factor = textZoom / 100f;
			PreviewTitleLabel.FontSize = 16 * factor;
			ArticleTitleLabel.FontSize = 18 * factor;
			ArticlePreviewTextLabel.FontSize = 16 * factor;
		}
		
		private void HandleButtonVisibilities((bool, bool, bool) tuple)
		{
			// The tuple order is purchase, login, voucher.
			var (purchaseButton, loginButton, voucherButton) = tuple;
			
			PurchaseButton.IsVisible = purchaseButton;
			LoginButton.IsVisible = loginButton;
			VoucherButton.IsVisible = voucherButton;
		}
		
		public Task ShowAsync()
		{
			// The panel starts pushed down by its own estimated height, so translating it to 0
			// slides it up into view.
			ButtonsLayout.TranslationY = GetButtonsLayoutTranslationY();
			ButtonsLayout.IsVisible = true;

			return Task.WhenAll(
				ButtonsLayout.TranslateTo(0, 0, 300, Easing.SinInOut),
				PreviewContent.FadeTo(1, 250)
			);
		}
		
		private double GetButtonsLayoutTranslationY()
		{
			// Only visible buttons are counted, so the result follows HandleButtonVisibilities;
			// for example, two buttons with spacing 8 and padding 16 at top and bottom give
			// 2*48+8+32 = 136.
			var visibleChildrenCount = ButtonsLayout.Children.Count(x => x.IsVisible);
			var buttonHeight = 48;
			var estimatedLayoutHeight = visibleChildrenCount * buttonHeight + (visibleChildrenCount - 1) * (ButtonsLayout.Spacing) + ButtonsLayout.Padding.Top + ButtonsLayout.Padding.Bottom;
			return estimatedLayoutHeight;
		}
		
		public async Task HideAsync()
		{
			await Task.WhenAll(
				ButtonsLayout.TranslateTo(0, GetButtonsLayoutTranslationY(), 300, Easing.SinInOut),
				PreviewContent.FadeTo(0, 250)
			);
			
			// The panel is hidden only after both animations finish, so the slide-out stays
			// visible.
			ButtonsLayout.IsVisible = false;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Narrower sizes leave the margins unchanged.
			if (width >= 800)
			{
				var layoutMargins = new Thickness(32, 0);
				PreviewImage.Margin = layoutMargins;
				PreviewImageGradient.Margin = layoutMargins;
			}
		}
	}
}

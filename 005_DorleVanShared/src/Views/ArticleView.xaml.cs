/*
 * Shows an article in a web view driven by its view model. While the view is active, each
 * non-empty source URL loads the page and hides the spinner, and changes to the preview flag add
 * or remove a payment overlay. Every binding context change passes the web view's URL interception
 * and text-to-speech extraction to the view model. Cleanup disconnects the web view's handler.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Shared.Controls.EventArgs;
using DorleVan.Shared.Models;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;
using ReactiveUI;

namespace DorleVan.Shared.Views;

public partial class ArticleView : ContentViewBase<IArticleViewModel>
{
	public ArticleView()
	{
		InitializeComponent();

		this.WhenActivated(disposables =>
		{
			this.WhenAnyValue(x => x.ViewModel.Source)
				.WhereNotEmpty()
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(SetWebViewUrl)
				.DisposeWith(disposables);
			
			this.WhenAnyValue(x => x.ViewModel.IsPreview)
				.SkipWhereIsFalse(1)
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(x => HandlePreviewViewsVisibilityAsync(x).Ignore())
				.DisposeWith(disposables);
		});
	}

	private void SetWebViewUrl(string url)
	{
		WebView.Source = url;
		WebView.TextZoom = ViewModel.TextZoom;
		WebView.IsVisible = true;
		ProgressIndicator.IsRunning = false;
	}

	private async Task HandlePreviewViewsVisibilityAsync(bool isPreview)
	{
		// An overlay already in the grid is reused, so repeated true values never add a second
		// one.
		var view = (ArticlePaymentView?)Grid.Children.FirstOrDefault(x => x is ArticlePaymentView);
		if (isPreview)
		{
			if (view is null)
			{
				view = new ArticlePaymentView(ViewModel.Article);
				Grid.Children.Add(view);
			}
			
			await view.ShowAsync();
			return;
		}
		
		// A false value with no overlay present does nothing.
		if (view is not null)
		{
			await view.HideAsync();
			// Removal waits for the hide animation to finish first.
			Grid.Children.Remove(view);
		}
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		
		// Runs on each binding context change, so a new view model gets the interception wiring
		// again.
		InitUrlInterception();
		ViewModel.GetTTSTextAsyncFunc = GetTTSTextFromWebView;
	}

	private void InitUrlInterception()
	{
		WebView.ShouldInterceptFunc = ViewModel.ShouldInterceptUrlFunc;
		// The event is found by its name at runtime, so this string must match the web view's
		// event name.
		ViewModel.UrlInterceptions = Observable.FromEventPattern<UrlInterceptedEventArgs>(WebView, "UrlIntercepted")
			.Select(x => x.EventArgs.UrlInterception);
	}

	private async Task<string> GetTTSTextFromWebView()
		=> (await WebView.GetInnerHtmlAsync()).PrepareForTTS();

	protected override void CleanupView()
	{
		base.CleanupView();
		WebView.Handler?.DisconnectHandler();
	}
}

using System;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Views.Base;
using DorleVan.Shared.ViewModels;
using UIColors = DorleVan.UI.Resources.ColorsDictionary;

namespace DorleVan.Shared.Views;

public partial class CoverDetailView : ContentViewBase<ICoverDetailViewModel>
{
	/// <summary>
	/// Passes null to the base and sets ViewModel itself so the view model exists before
	/// InitializeComponent applies the XAML bindings.
	/// </summary>
	public CoverDetailView(Cover cover, EditionAuthorizeResponse? authorization = null) : base(null)
	{
		ViewModel = new CoverDetailViewModel(cover, authorization);
		InitializeComponent();
		// Same color as the gradient's bottom stop with zero alpha, so the fade over the web view
		// runs from transparent to the kiosk background.
		GradientStop1.Color = UIColors.KioskBackground.MultiplyAlpha(0);
	}

	private async void OnPageLoadFinished(object sender, EventArgs e)
	{
		await WebView.FadeTo(1, 250);
	}
	
	protected override void CleanupView()
	{
		base.CleanupView();
		WebView.Handler?.DisconnectHandler(); // This is a ugly fix to avoid an ObjC crash when the web view still receives release processes events
	}
}

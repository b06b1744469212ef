/*
 * Whenever the view is given a size, it recomputes the margins of its text containers from a cover
 * image that scales with the view's height.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CoverPromotionItemView : ContentView
{
	private const float CoverImageWidth = 160;
	private const float CoverImageHeight = 216;

	public CoverPromotionItemView()
	{
		InitializeComponent();
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		if (height > 0)
		{
			SetLabelMargins(height);
		}
	}

	private void SetLabelMargins(double height)
	{
		var multiplier = height / CoverImageHeight;
		// Half the scaled cover width, minus an offset for the device type: a height of 432 gives
		// a multiplier of 2, so the margin is 160 - 24 = 136 on a phone and 112 elsewhere.
		var margin = (CoverImageWidth * multiplier / 2) - (DeviceInfo.Idiom == DeviceIdiom.Phone ? 24 : 48);

		TitleContainer.Margin = new Thickness(16, 0, margin, 0);
		PublishDateContainer.Margin = new Thickness(16, 0, margin, 0);
		InfoContainer.Margin = new Thickness(margin, 0, 16, 48);
	}
}

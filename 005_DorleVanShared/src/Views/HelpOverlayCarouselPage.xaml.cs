/*
 * Shows a help carousel page that, on its first layout while its container is transparent, fills
 * the carousel with five tips and fades and slides the container in. Closing fades the container
 * out, then runs the caller's close action, then disconnects the carousel's handler, in that
 * order.
 */
using System.Diagnostics.CodeAnalysis;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models.Help;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Views.Base;
using Splat;

namespace DorleVan.Shared.Views;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "XAML Designer doesn't display correct when methods are static.")]
public partial class HelpOverlayCarouselPage : ContentPage, IClosableView
{
	#region Private Fields

	/// <summary>
	/// Supplied by the creator and invoked once the fade-out finishes, so the caller decides how
	/// the page is removed.
	/// </summary>
	private readonly Action _closeAction;

	#endregion Private Fields

	#region Constructors

	public HelpOverlayCarouselPage(Action closeAction)
	{
		_closeAction = closeAction;

		InitializeComponent();
		SetupAccessibility();
	}

	#endregion Constructors

	#region Private Methods

	private void SetupAccessibility() =>
		Translations.acc_tip_carousel.AnnounceText();

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// Zero opacity marks the page as not yet shown. After the fade-in raises opacity to 1,
		// later size changes such as rotation skip rebuilding the items and rerunning the
		// animation.
		if (Container.Opacity == 0)
		{
			InitializeCarousel();

			AnimateViewsInAsync().Ignore();
		}
	}

	private void InitializeCarousel()
	{
		Carousel.ItemsSource = new[]
		{
			GetHelpItemLongPress(),
			new HelpCarouselItem(Translations.help_carousel_title_vertical_swipe, Translations.help_carousel_subtitle_vertical_swipe, "ic_swipe_vertically", Translations.help_carousel_text_vertical_swipe),
			new HelpCarouselItem(Translations.help_carousel_title_jump_back, Translations.help_carousel_subtitle_jump_back, "ic_tap_undo", Translations.help_carousel_text_jump_back),
			new HelpCarouselItem(Translations.help_carousel_title_content_tap, Translations.help_carousel_subtitle_content_tap, "ic_tap", Translations.help_carousel_text_content_tap),
			new HelpCarouselItem(Translations.help_carousel_title_horizontal_swipe, Translations.help_carousel_subtitle_horizontal_swipe, "ic_swipe_horizontally", Translations.help_carousel_text_horizontal_swipe),
		};
	}

	private static HelpCarouselItem GetHelpItemLongPress()
	{
		// When PDF sharing by email is enabled, the long-press tip describes both deletion and
		// sharing; otherwise it describes deletion only.
		var isDeletionAndShareAvailable = Locator.Current.GetService<IAppSettingsRepository>().ProfileSettings.IsPdfShareViaEmailEnabled;

		return new HelpCarouselItem(
			Translations.help_carousel_title_long_press,
			isDeletionAndShareAvailable ? Translations.help_carousel_subtitle_long_press_deletion_and_sharing : Translations.help_carousel_subtitle_long_press_deletion,
			"ic_longpress",
			isDeletionAndShareAvailable ? Translations.help_carousel_text_long_press_deletion_and_sharing : Translations.help_carousel_text_long_press_deletion);
	}

	private Task AnimateViewsInAsync()
	{
		// Starts the container 8 units below its final place, so TranslateTo(0, 0) slides it up
		// while it fades in.
		Container.TranslationY = 8;

		return Task.WhenAll(
			Container.FadeTo(1),
			Container.TranslateTo(0, 0));
	}

	private void OnClickCloseIcon(object sender, EventArgs e) =>
		CloseViewAsync().Ignore();

	public async Task CloseViewAsync(bool isAnimated = true)
	{
		await AnimateViewsOutAsync();

		_closeAction.Invoke();

		// Runs after the close action, so the carousel's handler is released only once the
		// fade-out has finished.
		Carousel?.Handler?.DisconnectHandler();
	}

	private Task AnimateViewsOutAsync() =>
		Container.FadeTo(0);

	#endregion Private Methods

}

/*
 * Shows a carousel of content items under a top bar that slides away when scrolling down and back
 * when scrolling up, with an actions dropdown and an audio overlay. The constructor subscribes to
 * colour changes at once, and each activation moves the carousel to the view model's position and
 * registers the scroll binding. Opening the dropdown adds a tap recognizer to the top bar, and
 * closing it clears all of the top bar's recognizers. CloseViewAsync disposes the colour
 * subscription, unloads the audio web view and disconnects the carousel handler, so it must run to
 * release them.
 */
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models.CustomEventArgs;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Resources;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using static DorleVan.Shared.Utils.Schedulers;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ContentsCarouselView : ContentViewBase<ViewModels.IContentsCarouselViewModel>
{
    /// <summary>
    /// Colour subscription created in InitColors during construction and disposed in
    /// CloseViewAsync.
    /// </summary>
    private IDisposable _colorsDisposable = default!;

    public ContentsCarouselView(ViewModels.IContentsCarouselViewModel viewModel, Action<bool> closeAction)
        : base(closeAction)
    {
        // Set before InitializeComponent so the view model is already present while the XAML
        // loads.
        ViewModel = viewModel;
        InitializeComponent();
        InitColors();

        // The scroll binding is given the activation disposable, so it is torn down on
        // deactivation and registered again on the next activation.
        this.WhenActivated((disposable) =>
        {
            DelayOnce.Do(this, GoToCurrentPost);
            RegisterScrollToTopBarBinding(disposable);
        });
    }

    private void GoToCurrentPost()
    {
        // The carousel may have been laid out before its items arrived; this puts it back on the
        // view model's position.
        if (ViewModel != null) Carousel.SetPositionSafe(ViewModel.CarouselPosition);
    }

    private void InitColors()
    {
        // StartWith applies the current colours once right away, then again on every change
        // signal; ObserveOn moves the work to the main scheduler because every assignment below
        // sets a UI property.
        _colorsDisposable = ColorsDictionary.ColorChangedSignals.StartWith(Unit.Default).ObserveOn(MainScheduler).SubscribeSafe(_ =>
        {
            var bg_col = ColorsDictionary.ContentTopBarBackground;
            var text_col = ColorsDictionary.ContentTopBarText;

            BackgroundColor = bg_col;
            TopBarBackground.BackgroundColor = bg_col;

            FeedButton.TintColorBase = text_col;
            BackButton.TintColorBase = text_col;
            ReaderButton.TintColorBase = text_col;
            ActionsButton.TintColorBase = text_col;

            ActionsDropDown.BackgroundColor = bg_col;

            SummaryIcon.TintColor = text_col;
            SummaryLabel.TextColor = text_col;
            SummaryDivider.BackgroundColor = text_col;

            AudioIcon.TintColor = text_col;
            AudioLabel.TextColor = text_col;
            AudioDivider.BackgroundColor = text_col;

            ShareIcon.TintColor = text_col;
            ShareLabel.TextColor = text_col;
            ShareDivider.BackgroundColor = text_col;

            IncreaseTextIcon.TintColor = text_col;
            IncreaseTextLabel.TextColor = text_col;
            IncreaseTextDivider.BackgroundColor = text_col;

            DecreaseTextIcon.TintColor = text_col;
            DecreaseTextLabel.TextColor = text_col;
            DecreaseTextDivider.BackgroundColor = text_col;

            DarkModeOnIcon.TintColor = text_col;
            DarkModeOnLabel.TextColor = text_col;
            DarkModeOffIcon.TintColor = text_col;
            DarkModeOffLabel.TextColor = text_col;
        });
    }

    /// <summary>
    /// Uses TranslationY as the state: 0 means shown, below 0 means hidden or moving. For example,
    /// with a 56-unit bar, scrolling down from 0 animates to -56 over 250 ms. Scrolling down while
    /// the bar is partway hidden does nothing, while scrolling up at any negative offset shows it
    /// again.
    /// </summary>
    private async void HandleShowingTopBar(ScrollDirection scrollDirection)
    {
        // Handle showing the topbar
        if (scrollDirection == ScrollDirection.Up && TopBar.TranslationY < 0)
        {
            await TopBar.TranslateTo(TopBar.X, 0, 250);
        }

        // Handle hiding the topbar
        if (scrollDirection == ScrollDirection.Down && TopBar.TranslationY == 0)
        {
            await TopBar.TranslateTo(TopBar.X, -TopBar.Height, 250);
        }
    }

    /// <summary>
    /// IsVisible turns false only after the fade-out finishes, so a tap during the fade-out starts
    /// another close animation rather than an open.
    /// </summary>
    private void OnClickToggleActionsDropDown(object? sender, EventArgs e)
    {
        if (ActionsDropDown.IsVisible)
        {
            AnimateActionsDropDownOutAsync().Ignore();
        }
        else
        {
            AnimateActionsDropDownInAsync().Ignore();
        }
    }

    /// <summary>
    /// Fade and scale run together over 150 ms. Hiding waits until they finish so the animation
    /// stays visible, and Clear also removes the close recognizer added when the dropdown opened.
    /// </summary>
    private async Task AnimateActionsDropDownOutAsync()
    {
        await Task.WhenAll([
            ActionsDropDown.FadeTo(0, 150),
            ActionsDropDown.ScaleTo(0.7, 150),
        ]);

        ActionsDropDown.IsVisible = false;
        ActionsDropDownCloseButton.IsVisible = false;
        TopBar.GestureRecognizers.Clear();
    }

    private async Task AnimateActionsDropDownInAsync()
    {
        ApplyDropdownDividerColorWorkaround();

        // Opacity and scale are reset before IsVisible turns true, so the dropdown does not flash
        // at full size before animating in.
        ActionsDropDown.Opacity = 0;
        ActionsDropDown.Scale = 0.7;
        ActionsDropDown.IsVisible = true;
        ActionsDropDownCloseButton.IsVisible = true;

        // A tap anywhere on the top bar now closes the dropdown until the close animation clears
        // this recognizer.
        TopBar.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() => AnimateActionsDropDownOutAsync().Ignore()),
        });

        await Task.WhenAll([
            ActionsDropDown.FadeTo(1, 150),
            ActionsDropDown.ScaleTo(1, 150),
        ]);

        // Track analytics event
        ViewModel?.TrackTapActionsAnalyticsEvent();
    }

    private void ApplyDropdownDividerColorWorkaround()
    {
    }

    /// <summary>
    /// The dropdown close is started without being awaited, so it runs alongside the overlay
    /// fade-in; the analytics call waits for the 250 ms fade.
    /// </summary>
    private async void OnClickShowAudio(object? sender, EventArgs e)
    {
        AnimateActionsDropDownOutAsync().Ignore();

        // Set the audio webview to the correct url, so it doesn't start autoplaying since we use the autoplay html attribute
        AudioWebView.Source = CreateAudioWebViewSource();
        AudioWebView.IsVisible = true;
        AudioView.IsVisible = true;

        await AudioView.FadeTo(1, 250);

        // Track analytics event
        ViewModel?.TrackBeginTimedPlayAudioAnalyticsEvent();
    }

    /// <summary>
    /// If the view model, current item or URL is null, the interpolation inserts an empty string as
    /// the source.
    /// </summary>
    private WebViewSource CreateAudioWebViewSource()
    {
        return new HtmlWebViewSource
        {
            Html = @$"
                <html>
                  <head>
                    <meta name=""viewport"" content=""initial-scale=1"">
                  </head>
                  <body style=""height: 90%; display: grid; align-items: end; justify-content: center; background: black;"">
                    <svg viewBox=""0 0 24 24"" xmlns=""http://www.w3.org/2000/svg"" style=""height: 40px; justify-self: center;"">
                      <path fill=""grey"" d=""m8 2.49v1.51 12.26a6.18 6.18 0 0 0 -4.54.43c-2.66 1.24-4.07 3.67-3.21 5.53a3 3 0 0 0 1.75 1.52 4.9 4.9 0 0 0 1.6.26 7 7 0 0 0 2.94-.69c2.11-.98 3.46-2.71 3.46-4.31v-9.3l11-1.63v7.2a6.18 6.18 0 0 0 -4.54.43c-2.66 1.24-4.07 3.67-3.21 5.53a3 3 0 0 0 1.75 1.51 4.69 4.69 0 0 0 1.6.26 7.12 7.12 0 0 0 2.94-.69c2.12-.98 3.46-2.71 3.46-4.31v-18zm10.7 18a4.27 4.27 0 0 1 -3 .36 1 1 0 0 1 -.61-.49c-.33-.71.55-2.08 2.23-2.87a5.1 5.1 0 0 1 2.1-.5 2.91 2.91 0 0 1 .92.14 1 1 0 0 1 .61.49.69.69 0 0 1 .07.29c-.02.77-.86 1.91-2.32 2.6zm-13 1a4.27 4.27 0 0 1 -3 .36 1 1 0 0 1 -.61-.49c-.33-.7.55-2.08 2.23-2.87a5.1 5.1 0 0 1 2.08-.49 2.91 2.91 0 0 1 .92.14 1 1 0 0 1 .61.49c.33.71-.56 2.08-2.23 2.87zm15.3-15.49-11 1.68v-3.49l11-1.83z""/>
                    </svg>
                    <audio controls controlsList=""nodownload"" autoplay style=""width: 90vw;"">
                      <source src=""{ViewModel?.CurrentViewModel?.ContentItem?.AudioUrl}"" type=""audio/mpeg"">
                    </audio>
                  </body>
                </html>"
        };
    }

    /// <summary>
    /// Unload runs only after the fade-out completes, so the overlay stays visible until it
    /// disappears.
    /// </summary>
    private async void OnClickCloseAudio(object? sender, EventArgs e)
    {
        await AudioView.FadeTo(0, 250);

        AudioWebView.Unload();
        AudioView.IsVisible = false;

        // Track analytics event
        ViewModel?.TrackEndTimedPlayAudioAnalyticsEvent();
    }

    /// <summary>
    /// Releases the audio page, colour subscription and carousel handler before the base close
    /// runs.
    /// </summary>
    public override Task CloseViewAsync(bool isAnimated = true)
    {
        AudioWebView.Unload();
        _colorsDisposable?.Dispose();

        Carousel?.Handler?.DisconnectHandler();

        return base.CloseViewAsync(isAnimated);
    }
}

/*
 * A collapsible panel with a tappable title strip and a content view that slides down from under
 * it. A dark overlay dims the area below while the panel is open. The first size change of the
 * content records its height and hides it above the strip. After that, a tap on the title opens or
 * closes the panel depending on where the content is, and a touch on the overlay closes it.
 * ContentHeight holds the full height that the open and close steps share.
 */
using DorleVan.Shared.Extensions;
using DorleVan.UI.Resources;

namespace DorleVan.Shared.Controls;

public class FlapView : Grid
{
    /// <summary>
    /// Set once through the ContentView init accessor. Because init runs after the constructor, the
    /// content is added after the title views.
    /// </summary>
    private readonly View _contentView;

    public FlapView()
    {
        RowSpacing = 0;
        ColumnSpacing = 0;

        InitRowDefinitions();
        InitTitleLabel();
        InitTitleBackgroundView();
        InitArrowIcon();
        InitBackgroundView();
    }

    private void InitRowDefinitions()
    {
        // Row 0 takes the height of the title strip. Row 1 holds the content and the overlay.
        RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                };
    }

    private void InitTitleLabel()
    {
        // The label, its BoxView background and the arrow all sit in row 0. The label and arrow
        // ignore input and sit above the box (ZIndex 3 over 2), so taps reach the box's gesture.
        TitleLabel = new Label
        {
            HeightRequest = DimensionsDictionary.Instance.HeightFlap,
            HorizontalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Padding = new Thickness(8d),
            Margin = 0,
            Style = StylesDictionary.Instance.KioskText,
            IsEnabled = false,
            InputTransparent = true,
            ZIndex = 3
        };
        TitleLabel.SizeChanged += HandleTitleSizeChanged;

        TitleLabel.FontSize = 15;

        Children.Add(TitleLabel);
    }

    private void HandleTitleSizeChanged(object sender, System.EventArgs args)
    {
        // Moves the arrow from the centre by half the title's width. For a label 120 wide, the
        // arrow moves 60 to the right and sits at the label's right edge, with its 8-unit left
        // margin as the gap.
        ArrowIcon.TranslationX = TitleLabel.Width / 2;
    }

    private void InitTitleBackgroundView()
    {
        TitleBackgroundView = new BoxView
        {
            Opacity = 0.97f,
            ZIndex = 2
        };
        TitleBackgroundView.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(HandleTitleButtonClicked) });

        Children.Add(TitleBackgroundView);
    }

    private async void HandleTitleButtonClicked(object sender)
    {
        // A negative TranslationY means the content is slid up out of view, so a tap opens the
        // panel; otherwise the tap closes it.
        if (ContentView.TranslationY < 0)
        {
            await OpenAsync();
        }
        else
        {
            await CloseAsync();
        }
    }

    private async Task OpenAsync()
    {
        // The heights are restored from ContentHeight before the slide, because closing and the
        // first size handler left them at 0.
        VerticalOptions = LayoutOptions.Fill;
        _contentView.HeightRequest = ContentHeight;
        BackgroundView.HeightRequest = ContentHeight;

        // NOTE: Due to the animation not adhearing to the boundries of the control which is automatically placed at
        // top of the screen, a delay is required to animate brightness of the flap bg.
        await Task.WhenAll(
            ContentView.TranslateTo(0, 0, 300, Easing.SinInOut),
            BackgroundView.FadeToDelayed(0.5d, TimeSpan.FromSeconds(0.1), 200),
            ArrowIcon.RotateTo(180d, 250u, Easing.SinInOut));

        // SetIsAccessible is passed false after opening and true after closing.
        this.SetIsAccessible(false);
    }

    public async Task CloseAsync()
    {
        // The height is read again only when it is positive, so a content view that is already
        // collapsed does not overwrite the stored height with 0.
        if (ContentView.Height > 0)
        {
            ContentHeight = ContentView.Height;
        }

        await Task.WhenAll(
            ContentView.TranslateTo(0, -ContentHeight, 300, Easing.SinInOut),
            BackgroundView.FadeToDelayed(0.00d, TimeSpan.FromSeconds(0.1), 200),
            ArrowIcon.RotateTo(0d, 250u, Easing.SinInOut));

        // The panel collapses only after the slide finishes. Zero heights and Start let the grid
        // shrink back to the title strip.
        _contentView.HeightRequest = 0;
        BackgroundView.HeightRequest = 0;
        VerticalOptions = LayoutOptions.Start;

        this.SetIsAccessible(true);
    }

    private void InitArrowIcon()
    {
        ArrowIcon = new IconView
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Icon = "ic_arrow_down",
            IconSize = 14,
            Margin = new Thickness(8, 0, 0, 0),
            IsEnabled = false,
            InputTransparent = true,
            ZIndex = 3
        };

        Children.Add(ArrowIcon);
    }

    private void InitBackgroundView()
    {
        // A black overlay in row 1 that has no height and no opacity until the panel opens, when
        // it fades to 0.5. A touch on it closes the panel.
        BackgroundView = new TouchObservableView
        {
            HeightRequest = 0,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Colors.Black,
            Opacity = 0,
        };
        BackgroundView.TouchBegan += HandleBackgroundTouched;

        Grid.SetRow(BackgroundView, 1);

        Children.Add(BackgroundView);
    }

    private async void HandleBackgroundTouched(object sender, System.EventArgs e)
    {
        await CloseAsync();
    }

    public View ContentView
    {
        get => _contentView;
        init
        {
            _contentView = value;
            // Asks for the full screen height in device-independent units (pixels divided by
            // density), so the content first lays out at full size. For example, 2400 px at
            // density 3 gives 800.
            _contentView.HeightRequest = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
            _contentView.SizeChanged += HandleInitialContentSize;
            _contentView.ZIndex = 1;
            Grid.SetRow(_contentView, 1);

            Children.Add(_contentView);
        }
    }

    /// <summary>
    /// This obtains the size of the content in order to collapse it initially.
    /// </summary>
    /// <param name="sender">The object</param>
    /// <param name="args">The event arguments</param>
    private void HandleInitialContentSize(object sender, System.EventArgs args)
    {
        // On the first layout, the handler stores the height, moves the content up by that amount
        // and collapses it, then unsubscribes so later size changes do not hide it again.
        ContentHeight = _contentView.Height;
        _contentView.TranslationY = -ContentHeight;
        _contentView.HeightRequest = 0;
        _contentView.SizeChanged -= HandleInitialContentSize;
    }

    public string Title
    {
        get => TitleLabel.Text;
        set => TitleLabel.Text = value;
    }

    public Color TitleColor
    {
        get => TitleLabel.TextColor;
        set
        {
            TitleLabel.TextColor = value;
            ArrowIcon.TintColor = value;
        }
    }

    /// <summary>
    /// Sets only the title strip's BoxView colour, not the colour of the grid itself.
    /// </summary>
    public Color BackgroundColor
    {
        get => TitleBackgroundView.BackgroundColor;
        set => TitleBackgroundView.BackgroundColor = value;
    }

    #region Private properties

    /// <summary>
    /// The last known full height of the content, used both for the open height and for the close
    /// slide distance.
    /// </summary>
    private double ContentHeight { get; set; }

    private Label TitleLabel { get; set; }

    private BoxView TitleBackgroundView { get; set; }

    private IconView ArrowIcon { get; set; }

    private TouchObservableView BackgroundView { get; set; }

    #endregion
}

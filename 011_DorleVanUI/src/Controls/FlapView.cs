/*
 * Implements a drop-down panel: a title bar in an Auto row and, below it, a content view plus a
 * dimming backdrop in a Star row. The panel counts as open or closed only by whether the content's
 * TranslationY is negative. Setting ContentView measures the content once through a one-shot
 * SizeChanged handler, then hides it above the row. Opening and closing slide the content, fade
 * the backdrop and rotate the arrow together. Tapping the title toggles between the two, and
 * touching the backdrop closes an open panel.
 */
using System;
using System.Threading.Tasks;
using DorleVan.UI.Extensions;
using DorleVan.UI.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorleVan.UI.Controls
{
    public class FlapView : Grid
    {
        private View _contentView;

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
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height=GridLength.Auto},
                new RowDefinition{Height=GridLength.Star}
            };
        }

        private void InitTitleLabel()
        {
            TitleLabel = new Label
            {
                HeightRequest = DimensionsDictionary.Instance.HeightFlap,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(8),
                Margin = new Thickness(0),
                Style = StylesDictionary.Instance.KioskText,
                IsEnabled = false,
                InputTransparent = true
            };
            TitleLabel.SizeChanged += HandleTitleSizeChanged;

            // One point above the platform's Medium size for this label.
            TitleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, TitleLabel) + 1;

            Children.Add(TitleLabel, 0, 0);
        }

        private void HandleTitleSizeChanged(object sender, EventArgs args)
        {
            // The arrow is centred in the same cell as the centred label, so shifting it by half
            // the label's width puts it at the label's right edge. For example, a 120-wide label
            // shifts it 60.
            ArrowIcon.TranslationX = TitleLabel.Width / 2;
        }

        private void InitTitleBackgroundView()
        {
            // Added after the label, this box would cover it until the ContentView setter
            // re-raises the title children.
            TitleBackgroundView = new BoxView{Opacity = 0.97f};
            TitleBackgroundView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(HandleTitleButtonClicked)
            });

            Children.Add(TitleBackgroundView, 0, 0);
        }

        private async void HandleTitleButtonClicked(object sender)
        {
            // A negative offset means the content is hidden above its row, so a tap opens it.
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
            // Expanding the view lets row 1 take space for the content and backdrop. CloseAsync
            // reverses this with Start.
            VerticalOptions = LayoutOptions.FillAndExpand;
            ContentView.HeightRequest = ContentHeight;

            // The content slides in over 300 ms. The backdrop fade gets 0.5, 0.1 s and 200 ms, and
            // the arrow turns to point up over 250 ms.
            await Task.WhenAll(
                ContentView.TranslateTo(0, 0, 300, Easing.SinInOut),
                BackgroundView.FadeToDelayed(0.5f, TimeSpan.FromSeconds(0.1), 200),
                ArrowIcon.RotateTo(180, 250, Easing.SinInOut)
            );

            this.SetIsAccessible(false);
        }

        public async Task CloseAsync()
        {
            // The height is captured now because it is zeroed after closing. OpenAsync reuses this
            // value; a closed panel has no height, so it keeps the one captured before.
            if (ContentView.Height > 0)
            {
                ContentHeight = ContentView.Height;
            }

            // Slides the content up by its full captured height, which is the same offset the
            // initial size handler applies.
            await Task.WhenAll(
                ContentView.TranslateTo(0, -ContentHeight, 300, Easing.SinInOut),
                BackgroundView.FadeToDelayed(0, TimeSpan.FromSeconds(0.1), 200),
                ArrowIcon.RotateTo(0, 250, Easing.SinInOut)
            );

            // Applied only after the animations, so the content and backdrop stay laid out while
            // they move.
            VerticalOptions = LayoutOptions.Start;
            ContentView.HeightRequest = 0;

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
                InputTransparent = true
            };

            Children.Add(ArrowIcon, 0, 0);
        }

        private void InitBackgroundView()
        {
            // A height request of 1 keeps the backdrop from claiming space of its own. It fills
            // row 1 only when the view expands.
            BackgroundView = new TouchObservableView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Opacity = 0
            };
            // Any touch on the backdrop closes the panel if it is open.
            BackgroundView.TouchBegan += HandleBackgroundTouched;

            Children.Add(BackgroundView, 0, 1);
        }

        private async void HandleBackgroundTouched(object sender, EventArgs e)
        {
            // The content is already hidden, so there is nothing to close.
            if (ContentView.TranslationY < 0)
            {
                return;
            }

            await CloseAsync();
        }

        public View ContentView
        {
            get => _contentView;
            set
            {
                _contentView = value;
                // A large height request lets the first layout report the content's full height,
                // which the one-shot size handler records.
                _contentView.HeightRequest = DeviceDisplay.MainDisplayInfo.Height;
                _contentView.SizeChanged += HandleInitialContentSize;

                Children.Add(_contentView, 0, 1);

                // The content was added last and would cover the title bar. Raising the
                // background, then label, then arrow keeps that stacking order. The label and
                // arrow are input-transparent, so taps reach the background's gesture.
                RaiseChild(TitleBackgroundView);
                RaiseChild(TitleLabel);
                RaiseChild(ArrowIcon);
            }
        }

        private void HandleInitialContentSize(object sender, EventArgs args)
        {
            ContentHeight = _contentView.Height;
            _contentView.TranslationY = -ContentHeight;
            _contentView.HeightRequest = 0;

            // Unsubscribing after the first size report keeps later layout passes from hiding the
            // content again.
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
        /// Reads and writes the title bar's box view, not the grid's own background.
        /// </summary>
        public Color BackgroundColor
        {
            get => TitleBackgroundView.BackgroundColor;
            set => TitleBackgroundView.BackgroundColor = value;
        }

        private double ContentHeight { get; set; }
        private Label TitleLabel { get; set; }
        private BoxView TitleBackgroundView { get; set; }
        private IconView ArrowIcon { get; set; }
        private TouchObservableView BackgroundView { get; set; }
    }
}

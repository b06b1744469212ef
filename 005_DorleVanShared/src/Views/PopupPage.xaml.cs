/*
 * Shows caller-supplied content in a page that fades and scales in on first layout and animates
 * out on close. When scrolling is off, the content goes into a plain container. On iOS it goes
 * straight into a scroll view. On other platforms it starts in the plain container and moves into
 * the scroll view after its first size change if it is too tall. Closing animates out, calls the
 * config's close action, detaches the content and stops listening for display changes, which
 * otherwise reapply the margin.
 */
using CommunityToolkit.Maui.Core;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Views.Base;
using DorleVan.UI;
using DorleVan.UI.Resources;
namespace DorleVan.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPage : ContentPage, IClosableView
    {
        private readonly Action _closeAction;
        public Color IconColor
        {
            // Write-only; it sets the close icon's tint.
            set => CloseIcon.TintColorBase = value;
        }

        public PopupPage(PopupPageConfig config)
        {
            _closeAction = config.CloseAction;

            InitializeComponent();
            InitContentView(config);

            // Wrapping content is centred vertically; otherwise it stretches to fill the height.
            ContentContainerView.VerticalOptions = config.WrapsHeight ? LayoutOptions.Center : LayoutOptions.Fill;

            ApplyContentContainerMargin();

            // This static event is unsubscribed only in CloseViewAsync.
            DeviceDisplay.MainDisplayInfoChanged += OnDisplayInfoChanged;
        }

        private void InitContentView(PopupPageConfig config)
        {
            if (config.ScrollOrientation == ScrollOrientation.Neither)
            {
                ContentView.Content = config.Content;
                ContentView.IsVisible = true;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                ScrollView.Content = config.Content;
                ScrollView.IsVisible = true;
                ScrollView.Orientation = config.ScrollOrientation;
            }
            else
            {
                ContentView.Content = config.Content;
                ContentView.IsVisible = true;
                ContentView.SizeChanged += HandleContentViewSize;
            }
        }

        private void HandleContentViewSize(object sender, EventArgs e)
        {
            // Example: container height 800 and vertical margin 40 give a limit of 760, so content
            // 780 tall moves into the scroll view.
            if (ContentView.Height >= ContainerView.Height - ContentContainerView.Margin.VerticalThickness)
            {
                ContentView.IsVisible = false;
                var content = ContentView.Content;
                ContentView.Content = null;
                ScrollView.Content = content;
                ScrollView.IsVisible = true;
            }

            // Unsubscribing after the first size change makes the overflow check run once.
            ContentView.SizeChanged -= HandleContentViewSize;
        }

        private void ApplyContentContainerMargin()
        {
            ContentContainerView.Margin = DimensionsDictionary.PaddingPopupView;
        }

        private void OnDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            ApplyContentContainerMargin();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The entry animation plays only while the container is fully transparent, so
            // relayouts after it has faded in don't replay it.
            if (ContainerView.Opacity == 0)
            {
                AnimateViewsInAsync().Ignore();
            }
        }

        private Task AnimateViewsInAsync()
        {
            // The content starts at 70% scale and grows back to full size over 200 ms while the
            // container fades in.
            ContentContainerView.Scale = 0.7;

            var fadeTask = ContainerView.FadeTo(1);
            var scaleTask = ContentContainerView.ScaleTo(1, 200);

            return Task.WhenAll(fadeTask, scaleTask);
        }

        private void OnClickCloseIcon(object sender, EventArgs e)
        {
            CloseViewAsync().Ignore();
        }

        public async Task CloseViewAsync(bool isAnimated = true)
        {
            await AnimateViewsOutAsync();

            // The close action runs only after the exit animation finishes; afterwards both hosts
            // release the content.
            _closeAction();
            ContentView.Content = null;
            ScrollView.Content = null;
            DeviceDisplay.MainDisplayInfoChanged -= OnDisplayInfoChanged;
        }

        private Task AnimateViewsOutAsync()
        {
            var fadeTask = ContainerView.FadeTo(0);
            var scaleTask = ContentContainerView.ScaleTo(0.7, 200);

            return Task.WhenAll(fadeTask, scaleTask);
        }
    }
}

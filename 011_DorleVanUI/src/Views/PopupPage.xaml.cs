/*
 * Shows caller-supplied content in a popup page that fades and scales in when built and out when
 * closed. The constructor takes content, scroll orientation and height wrapping from the config,
 * sets margins for the current display, and subscribes to display changes so margins follow
 * rotation. Closing animates out, runs the config's close action, detaches the content and
 * unsubscribes.
 */
using System;
using System.Threading.Tasks;
using DorleVan.UI.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class PopupPage : ContentPage, IClosablePage
  {
    /// <summary>
    /// Runs once the closing animation has finished.
    /// </summary>
    readonly Action _closeAction;

    public PopupPage (PopupPageConfig config)
    {
      _closeAction = config.CloseAction;

      InitializeComponent ();

      ContentView.Content = config.Content;
      ContentView.Orientation = config.ScrollOrientation;
      // With wrapped height the container is centered vertically; otherwise it fills the page.
      ContentContainerView.VerticalOptions = config.WrapsHeight
        ? LayoutOptions.Center
        : LayoutOptions.FillAndExpand;

      SetMargin (DeviceDisplay.MainDisplayInfo);
      AnimateViewsInAsync ().Ignore ();

      DeviceDisplay.MainDisplayInfoChanged += OnDisplayInfoChanged;
    }

    void SetMargin (DisplayInfo displayInfo)
    {
      var isPhone = DeviceInfo.Idiom == DeviceIdiom.Phone;
      // Phones get 16 everywhere; other devices get 160, or 160 sideways and 40 vertically in
      // landscape.
      ContentContainerView.Margin = displayInfo.Orientation == DisplayOrientation.Portrait
        ? new Thickness (isPhone ? 16 : 160)
        : new Thickness (isPhone ? 16 : 160, isPhone ? 16 : 40);
    }

    void OnDisplayInfoChanged (object sender, DisplayInfoChangedEventArgs e)
    {
      SetMargin (e.DisplayInfo);
    }

    Task AnimateViewsInAsync ()
    {
      // Start transparent at 70% size so the animations grow and fade to full.
      Opacity = 0;
      ContainerView.Scale = .7;
      return Task.WhenAll (
        this.FadeTo (1, 250),
        ContainerView.ScaleTo (1, 200));
    }

    void OnClickCloseIcon (object sender, EventArgs e)
    {
      ClosePageAsync().Ignore ();
    }

    public async Task ClosePageAsync (bool isAnimated = true)
    {
      await AnimateViewsOutAsync ();

      _closeAction.Invoke ();

      ContentView.Content = null;

      // Unsubscribing keeps the static display event from holding onto this page.
      DeviceDisplay.MainDisplayInfoChanged -= OnDisplayInfoChanged;
    }

    Task AnimateViewsOutAsync ()
    {
      return Task.WhenAll (
        this.FadeTo (0, 250),
        ContainerView.ScaleTo (.7, 200));
    }

    public Color IconColor
    {
      set { CloseIcon.TintColorBase = value; }
    }
  }
}

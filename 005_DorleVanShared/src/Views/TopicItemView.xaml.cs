/*
 * Builds a topic list item that is itself hidden from accessibility; each time a TopicViewModel is
 * bound, it labels the item with the topic title and shows the progress indicator only while
 * VoiceOver is off.
 */
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.ViewModels;
using Splat;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TopicItemView : ContentView
{
  private readonly IAccessibilityService? _accessibilityService;

  public TopicItemView()
  {
    _accessibilityService = Locator.Current.GetService<IAccessibilityService>();
    InitializeComponent();
    SetupAccessibility();
  }

  private void SetupAccessibility()
  {
    this.SetIsAccessible(false);
    SetCurrentCategoryButton.SetAccessibilityHint(Translations.acc_hint_highlight);
  }

  protected override void OnBindingContextChanged()
  {
    base.OnBindingContextChanged();

    // A null or other context returns early, keeping the earlier label and indicator visibility.
    if (BindingContext is not TopicViewModel topic)
    {
      return;
    }

    ProgressIndicator.IsVisible = !_accessibilityService!.IsVoiceOverRunning;
    this.SetAccessibilityLabel(topic.Title);
  }
}

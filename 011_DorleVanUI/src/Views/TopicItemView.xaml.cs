/*
 * Shows one topic item: the accessibility service is resolved from the Splat locator,
 * accessibility is set up once the XAML is built, and each TopicViewModel binding context updates
 * the view's accessibility label and the progress indicator's visibility.
 */
namespace DorleVan.UI.Views
{
    using DorleVan.Contracts.Services.Accessibility;
    using DorleVan.Localization;
    using DorleVan.UI.Extensions;
    using DorleVan.ViewModels;

    using Splat;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Displays and handles user-interaction with a <see cref="TopicViewModel"/>.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicItemView : ContentView
    {
        private readonly IAccessibilityService _accessibilityService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TopicItemView"/> class.
        /// </summary>
        public TopicItemView()
        {
            this._accessibilityService = Locator.Current.GetService<IAccessibilityService>();

            // SetupAccessibility must run after this because it uses SetCurrentCategoryButton,
            // which the XAML creates.
            this.InitializeComponent();

            this.SetupAccessibility();
        }

        private void SetupAccessibility()
        {
            this.SetIsAccessible(false);
            this.SetCurrentCategoryButton.SetAccessibilityHint(Translations.acc_hint_highlight);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context, including null, leaves the indicator and label as they
            // were.
            if (this.BindingContext is TopicViewModel viewModel)
            {
                this.ProgressIndicator.IsVisible = !this._accessibilityService.IsVoiceOverRunning;
                this.SetAccessibilityLabel(viewModel.Title);
            }
        }
    }
}

/*
 * Builds the content feed page's view tree in code. A single-cell grid stacks four layers, each
 * later child drawn above the earlier ones: the web view, a transparent full-screen button, the
 * top bar (title, buttons and actions drop-down), and the loading indicator. The page's resource
 * dictionary is set up first, because every control reads its colours and fonts through
 * GetStaticResource. Small factory helpers give the repeated buttons, action rows, icons, labels
 * and dividers a shared style.
 */
namespace DorleVan.UI.Views {
    using global::System.Collections.Generic;
    using global::DorleVan.UI.Controls;
    using global::DorleVan.UI.Converters;
    using global::DorleVan.UI.Effects;
    using global::DorleVan.UI.Extensions;
    using global::DorleVan.UI.Resources;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;


    public partial class ContentFeedPage : DorleVan.UI.Views.Base.ContentPageBase<DorleVan.Contracts.ViewModels.IContentFeedViewModel> {

        /// <summary>
        /// Resources must be assigned before the first GetStaticResource call. Otherwise that
        /// lookup falls through to the application resources or throws KeyNotFoundException.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ResourceDictionary();
            resources.MergedDictionaries.Add(new ColorsDictionary());
            resources.MergedDictionaries.Add(new StylesDictionary());
            resources.Add("InverseBoolConverter", new InverseBoolConverter());
            this.Resources = resources;

            this.SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.ModalPresentationStyleProperty,
                global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.FormSheet);
            this.BackgroundColor = GetStaticResource<Color>("content_top_bar_background");

            var rootGrid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Web content
            this.WebView = new WebViewPro {
                BackgroundColor = GetStaticResource<Color>("content_top_bar_background"),
                IsVisible = false,
            };
            Grid.SetRow(this.WebView, 0);
            Grid.SetColumn(this.WebView, 0);
            this.WebView.SetBinding(WebViewPro.AuthorizedUrlProperty, "ContentFeedUrl");
            this.WebView.SetBinding(WebViewPro.AuthTokenProperty, "UserAuthToken");
            this.WebView.SetValue(WebViewPro.SupportsTailwindCssDarkModeProperty, true);
            this.WebView.PageLoadFinished += this.OnPageLoadFinished;
            this.WebView.PageLoadFailed += this.OnPageLoadFailed;
            this.WebView.UrlIntercepted += this.OnUrlIntercepted;
            this.WebView.Scrolled += this.OnScrolled;
            this.WebView.SetBinding(WebViewPro.IsTextSelectableProperty, new Binding("IsTextSelectable", BindingMode.TwoWay));
            this.WebView.SetBinding(WebViewPro.IsDarkModeEnabledProperty, new Binding("IsDarkModeEnabled", BindingMode.TwoWay));
            rootGrid.Children.Add(this.WebView);

            // Full-screen button that closes the actions drop-down
            this.ActionsDropDownCloseButton = new Button {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
            };
            Grid.SetRow(this.ActionsDropDownCloseButton, 0);
            Grid.SetColumn(this.ActionsDropDownCloseButton, 0);
            this.ActionsDropDownCloseButton.Clicked += this.OnClickToggleActionsDropDown;
            rootGrid.Children.Add(this.ActionsDropDownCloseButton);

            // Top bar
            this.TopBar = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Start,
            };
            Grid.SetRow(this.TopBar, 0);
            Grid.SetColumn(this.TopBar, 0);
            this.TopBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.TopBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            this.TopBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.TopBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            this.TopBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            this.TopBarBackground = new BoxView {
                BackgroundColor = GetStaticResource<Color>("content_top_bar_background"),
            };
            Grid.SetRow(this.TopBarBackground, 0);
            Grid.SetColumn(this.TopBarBackground, 0);
            Grid.SetColumnSpan(this.TopBarBackground, 3);
            ApplyShadow(this.TopBarBackground);
            this.TopBar.Children.Add(this.TopBarBackground);

            var topBarCloseButton = new Button {
                HeightRequest = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };
            Grid.SetRow(topBarCloseButton, 1);
            Grid.SetColumn(topBarCloseButton, 0);
            Grid.SetColumnSpan(topBarCloseButton, 3);
            topBarCloseButton.Clicked += this.OnClickToggleActionsDropDown;
            this.TopBar.Children.Add(topBarCloseButton);

            var titleContainer = new ContentView();
            Grid.SetRow(titleContainer, 0);
            Grid.SetColumn(titleContainer, 0);
            Grid.SetColumnSpan(titleContainer, 3);
            titleContainer.SetValue(ViewEffects.HasSafeAreaPaddingProperty, true);
            titleContainer.SetValue(ViewEffects.ExcludesSafeAreaBottomProperty, true);

            this.TitleLabel = new Label {
                WidthRequest = 180,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = GetStaticResource<Color>("content_top_bar_text"),
                FontFamily = GetStaticResource<string>("fontMedium"),
                FontSize = 18,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            this.TitleLabel.SetBinding(Label.TextProperty, "Title");
            titleContainer.Content = this.TitleLabel;
            this.TopBar.Children.Add(titleContainer);

            this.KioskButton = CreateTopBarButton("ic_kiosk", new Thickness(15, 15, 0, 15), "button_text_reader_navigation_back");
            Grid.SetRow(this.KioskButton, 0);
            Grid.SetColumn(this.KioskButton, 0);
            this.KioskButton.HorizontalOptions = LayoutOptions.Start;
            this.KioskButton.SetBinding(IconButton.CommandProperty, "NavigateBackToKioskCommand");
            this.TopBar.Children.Add(this.KioskButton);

            this.BackButton = CreateTopBarButton("ic_arrow_left2", new Thickness(15), "back");
            Grid.SetRow(this.BackButton, 0);
            Grid.SetColumn(this.BackButton, 1);
            this.BackButton.HorizontalOptions = LayoutOptions.Start;
            this.BackButton.Click += this.OnCloseClicked;
            this.BackButton.AutomationId = "CloseIcon";
            this.BackButton.SetBinding(VisualElement.IsVisibleProperty, "ShowsBackButton");
            this.TopBar.Children.Add(this.BackButton);

            this.ActionsButton = CreateTopBarButton("ic_actions", new Thickness(15), "button_text_content_actions");
            Grid.SetRow(this.ActionsButton, 0);
            Grid.SetColumn(this.ActionsButton, 2);
            this.ActionsButton.HorizontalOptions = LayoutOptions.End;
            this.ActionsButton.Click += this.OnClickToggleActionsDropDown;
            this.TopBar.Children.Add(this.ActionsButton);

            // Actions drop-down
            this.ActionsDropDown = new StackLayout {
                WidthRequest = 240,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(12),
                Spacing = 12,
                AnchorX = 1,
                AnchorY = 0,
                BackgroundColor = GetStaticResource<Color>("content_top_bar_background"),
                IsVisible = false,
            };
            Grid.SetRow(this.ActionsDropDown, 1);
            Grid.SetColumn(this.ActionsDropDown, 0);
            Grid.SetColumnSpan(this.ActionsDropDown, 3);
            ApplyShadow(this.ActionsDropDown);

            this.IncreaseTextIcon = CreateActionIcon("ic_text_increase");
            this.IncreaseTextLabel = CreateActionLabel("button_text_increase_text_size");
            this.ActionsDropDown.Children.Add(CreateActionRow("IncreaseTextZoomCommand", null, this.IncreaseTextIcon, this.IncreaseTextLabel));

            this.IncreaseTextDivider = CreateDivider();
            this.ActionsDropDown.Children.Add(this.IncreaseTextDivider);

            this.DecreaseTextIcon = CreateActionIcon("ic_text_decrease");
            this.DecreaseTextLabel = CreateActionLabel("button_text_decrease_text_size");
            this.ActionsDropDown.Children.Add(CreateActionRow("DecreaseTextZoomCommand", null, this.DecreaseTextIcon, this.DecreaseTextLabel));

            this.DecreaseTextDivider = CreateDivider();
            this.ActionsDropDown.Children.Add(this.DecreaseTextDivider);

            this.DarkModeOnIcon = CreateActionIcon("ic_dark_mode_on");
            this.DarkModeOnLabel = CreateActionLabel("button_text_dark_mode_on");
            var darkModeOnRow = CreateActionRow("SetDarkModeEnabledCommand",
                ((IMarkupExtension)new BooleanExtension { Value = "True" }).ProvideValue(null),
                this.DarkModeOnIcon, this.DarkModeOnLabel);
            darkModeOnRow.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsDarkModeEnabled", converter: GetStaticResource<IValueConverter>("InverseBoolConverter")));
            this.ActionsDropDown.Children.Add(darkModeOnRow);

            this.DarkModeOffIcon = CreateActionIcon("ic_dark_mode_off");
            this.DarkModeOffLabel = CreateActionLabel("button_text_dark_mode_off");
            var darkModeOffRow = CreateActionRow("SetDarkModeEnabledCommand",
                ((IMarkupExtension)new BooleanExtension { Value = "False" }).ProvideValue(null),
                this.DarkModeOffIcon, this.DarkModeOffLabel);
            darkModeOffRow.SetBinding(VisualElement.IsVisibleProperty, "IsDarkModeEnabled");
            this.ActionsDropDown.Children.Add(darkModeOffRow);

            this.TopBar.Children.Add(this.ActionsDropDown);
            rootGrid.Children.Add(this.TopBar);

            // Loading indicator
            this.ProgressIndicator = new CircleActivityIndicator {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 140, 0, 0),
            };
            Grid.SetRow(this.ProgressIndicator, 0);
            Grid.SetColumn(this.ProgressIndicator, 0);
            this.ProgressIndicator.SetValue(CircleActivityIndicator.IsRunningProperty, true);
            rootGrid.Children.Add(this.ProgressIndicator);

            this.Content = rootGrid;
        }

        /// <summary>
        /// Safe-area padding without the bottom inset keeps the icons clear of the top screen edge.
        /// The pressed tint comes from the primary button colour.
        /// </summary>
        private IconButton CreateTopBarButton(string icon, Thickness iconPadding, string textKey) {
            var button = new IconButton();
            button.SetValue(IconButton.IconPaddingProperty, iconPadding);
            button.SetValue(IconButton.IconProperty, icon);
            button.SetValue(IconButton.IconSizeProperty, 24d);
            button.TintColorBase = GetStaticResource<Color>("content_top_bar_text");
            button.TintColorPressed = GetStaticResource<Color>("button_primary_background");
            button.Text = Translate(textKey);
            button.SetValue(ViewEffects.HasSafeAreaPaddingProperty, true);
            button.SetValue(ViewEffects.ExcludesSafeAreaBottomProperty, true);
            return button;
        }

        /// <summary>
        /// The command is bound by path against the row's inherited binding context. The parameter
        /// is only set when non-null, so the text-zoom rows pass none while the dark-mode rows pass
        /// a boolean.
        /// </summary>
        private static StackLayout CreateActionRow(string commandPath, object commandParameter, params View[] children) {
            var row = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
            };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            if (commandParameter != null) {
                tap.CommandParameter = commandParameter;
            }
            row.GestureRecognizers.Add(tap);
            foreach (var child in children) {
                row.Children.Add(child);
            }
            return row;
        }

        private IconView CreateActionIcon(string icon) {
            var iconView = new IconView {
                HorizontalOptions = LayoutOptions.Start,
            };
            iconView.SetValue(IconView.IconProperty, icon);
            iconView.SetValue(IconView.IconSizeProperty, 24d);
            iconView.TintColor = GetStaticResource<Color>("content_top_bar_text");
            return iconView;
        }

        private Label CreateActionLabel(string textKey) {
            return new Label {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontFamily = GetStaticResource<string>("fontLight"),
                Text = Translate(textKey),
                TextColor = GetStaticResource<Color>("content_top_bar_text"),
            };
        }

        /// <summary>
        /// Draws a 1-unit line in the text colour at 10% opacity.
        /// </summary>
        private BoxView CreateDivider() {
            return new BoxView {
                HeightRequest = 1,
                BackgroundColor = GetStaticResource<Color>("content_top_bar_text"),
                Opacity = 0.1,
            };
        }

        /// <summary>
        /// Used by both the top-bar background and the drop-down so they share one subtle shadow.
        /// </summary>
        private static void ApplyShadow(BindableObject view) {
            view.SetValue(ViewEffects.HasShadowProperty, true);
            view.SetValue(ViewEffects.ShadowOpacityProperty, 0.1f);
            view.SetValue(ViewEffects.ShadowRadiusProperty, 3f);
            view.SetValue(ViewEffects.ShadowOffsetYProperty, 0f);
        }

        /// <summary>
        /// Resolves the key through TranslateExtension with no service provider and casts the
        /// result to string.
        /// </summary>
        private static string Translate(string key) {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Page resources win over application resources. A hit is returned by direct cast, so a
        /// wrong T throws InvalidCastException, and a key missing from both throws
        /// KeyNotFoundException.
        /// </summary>
        private T GetStaticResource<T>(string key) {
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value)) {
                return (T)value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return (T)value;
            }
            throw new KeyNotFoundException($"Static resource '{key}' not found.");
        }
    }
}

/*
 * Builds a tappable icon with an optional caption: a Grid stacks an IconView over a Label and lays
 * a TouchObservableView across both rows to catch touches. Each bindable property's callback
 * pushes its value down into those child views, so the children hold what is shown while the
 * button's properties are the public face. Touch begin and end from the overlay swap the icon and
 * caption between TintColorPressed and TintColorBase. Short taps reach callers through the
 * forwarded Click event and through the Command handed to the overlay.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using DorleVan.Shared.Extensions;

namespace DorleVan.Shared.Controls
{
    public class IconButton : Grid
    {
        /// <summary>
        /// The command is not run here; the overlay stores it and executes it after a short tap, so
        /// this property only relays the value.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ICommand), default(ICommand), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            ((IconButton)bindable).TouchObservableView.Command = (ICommand)newValue;
        });

        /// <summary>
        /// Forwards the name to IconView, which turns it into an SVG path and ignores empty names.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(string), "", BindingMode.TwoWay,
                                                                                       propertyChanged: (bindable, oldValue, newValue) =>
                                                                                       {
                                                                                           IconButton iconButton = (IconButton)bindable;
                                                                                           iconButton.IconView.Icon = newValue.ToString();
                                                                                       });

        /// <summary>
        /// The base tint colours both the icon and the caption, and it is the colour restored when
        /// a touch ends or is cancelled.
        /// </summary>
        public static readonly BindableProperty TintColorBaseProperty = BindableProperty.Create(nameof(TintColorBase), typeof(Color), typeof(Color), Colors.Black, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
         {
             IconButton iconButton = (IconButton)bindable;
             iconButton.IconView.TintColor = (Color)newValue;
             iconButton.TextLabel.TextColor = (Color)newValue;
         });

        /// <summary>
        /// There is no callback: the pressed colour is read only when a touch begins, so a change
        /// during a press shows on the next press.
        /// </summary>
        public static readonly BindableProperty TintColorPressedProperty = BindableProperty.Create(nameof(TintColorPressed), typeof(Color), typeof(Color), Colors.Black, BindingMode.TwoWay);

        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(double), 20.0, BindingMode.TwoWay, propertyChanged:
            (bindable, oldValue, newValue) =>
            {
                IconButton iconButton = (IconButton)bindable;
                double     size       = (double)newValue;
                iconButton.IconView.IconSize = size;
                // Only on Android is the overlay given an explicit size, equal to the icon plus
                // the padding. For example, size 20 with padding 8 on every side gives a 36 by 36
                // touch area. IconPadding is read at this moment, so a later padding change does
                // not resize the overlay here.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    iconButton.TouchObservableView.HeightRequest = size + iconButton.IconPadding.Top + iconButton.IconPadding.Bottom;
                    iconButton.TouchObservableView.WidthRequest  = size + iconButton.IconPadding.Left + iconButton.IconPadding.Right;
                }
            });

        /// <summary>
        /// The padding goes on the Grid, and the overlay gets the mirrored negative margin so it
        /// stretches back over the padded band. For example, padding 8 gives margin -8, so the
        /// whole padded area responds to touch.
        /// </summary>
        public static readonly BindableProperty IconPaddingProperty = BindableProperty.Create(nameof(IconPadding), typeof(Thickness), typeof(Thickness), default(Thickness), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            IconButton indicator = (IconButton)bindable;
            Thickness  padding   = (Thickness)newValue;
            indicator.Padding                  = padding;
            indicator.TouchObservableView.Margin = new Thickness(-padding.Left, -padding.Top, -padding.Right, -padding.Bottom);
        });

        /// <summary>
        /// A null or empty caption hides the label; the label's colour is set again to the current
        /// base tint.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(string), string.Empty, BindingMode.TwoWay,
                                                                                        propertyChanged: (bindable, oldValue, newValue) =>
                                                                                        {
                                                                                            IconButton iconButton = (IconButton)bindable;
                                                                                            string     text       = (string)newValue;
                                                                                            iconButton.TextLabel.Text      = text;
                                                                                            iconButton.TextLabel.IsVisible = !string.IsNullOrEmpty(text);
                                                                                            iconButton.TextLabel.TextColor = iconButton.TintColorBase;
                                                                                        });

        /// <summary>
        /// This field hides the inherited IsEnabledProperty, and its callback goes through the new
        /// IsEnabled setter so the opacity dimming also follows bindings.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(bool), true, BindingMode.TwoWay,
                                                                                            propertyChanged: (bindable, oldValue, newValue) =>
                                                                                            {
                                                                                                IconButton iconButton = (IconButton)bindable;
                                                                                                bool       isEnabled  = (bool)newValue;
                                                                                                iconButton.IsEnabled = isEnabled;
                                                                                            });

        private IconView IconView { get; }

        private TouchObservableView TouchObservableView { get; }

        private Label TextLabel { get; }

        public IconButton()
        {
            // Two equal star rows: the icon sits at the top of the first row and the caption at
            // the top of the second.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            IconView = new IconView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions   = LayoutOptions.Start
            };
            // The child views are marked not accessible, so accessibility is set on the button
            // itself through the methods below.
            IconView.SetIsAccessible(false);

            TextLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions   = LayoutOptions.Start,
                FontFamily        = DeviceInfo.Platform == DevicePlatform.Android ? "sans-serif-light" : "HelveticaNeue-Light"
            };
            TextLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, TextLabel);

            TouchObservableView = new TouchObservableView();
            TouchObservableView.SetIsAccessible(false);
            TouchObservableView.TouchBegan += HandleTouchBegan;
            TouchObservableView.TouchEnd   += HandleTouchEnd;

            Grid.SetRow(IconView, 0);
            Grid.SetRow(TextLabel, 1);
            // The overlay spans both rows and is added last, so it lies above the icon and label
            // and receives their touches.
            Grid.SetRow(TouchObservableView, 0);
            Grid.SetRowSpan(TouchObservableView, 2);

            Children.Add(IconView);
            Children.Add(TextLabel);
            Children.Add(TouchObservableView);
        }

        /// <summary>
        /// Press feedback: both the icon and the caption switch to TintColorPressed while the
        /// finger is down.
        /// </summary>
        private void HandleTouchBegan(object sender, System.EventArgs e)
        {
            IconView.TintColor  = TintColorPressed;
            TextLabel.TextColor = TintColorPressed;
        }

        /// <summary>
        /// The overlay raises this on release and also on cancel, so the base tint comes back
        /// either way.
        /// </summary>
        private void HandleTouchEnd(object sender, System.EventArgs e)
        {
            IconView.TintColor  = TintColorBase;
            TextLabel.TextColor = TintColorBase;
        }

        /// <summary>
        /// Handlers are attached directly to the overlay's Click, so the sender they receive is the
        /// TouchObservableView and not this button.
        /// </summary>
        public event EventHandler Click
        {
            add => TouchObservableView.Click += value;
            remove => TouchObservableView.Click -= value;
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
		
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color TintColorBase
        {
            get => (Color)GetValue(TintColorBaseProperty);
            set => SetValue(TintColorBaseProperty, value);
        }

        public Color TintColorPressed
        {
            get => (Color)GetValue(TintColorPressedProperty);
            set => SetValue(TintColorPressedProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Thickness IconPadding
        {
            get => (Thickness)GetValue(IconPaddingProperty);
            set => SetValue(IconPaddingProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Hides VisualElement.IsEnabled so that enabling also sets the opacity: 1 when enabled,
        /// 0.5 when disabled. The getter reads the base property, not the IsEnabledProperty
        /// declared above.
        /// </summary>
        public new bool IsEnabled
        {
            get => base.IsEnabled;
            set
            {
                base.IsEnabled = value;
                base.Opacity   = value ? 1 : 0.5f;
            }
        }

        public void SetIsAccessible(bool isAccessible) => AccessibilityExtensions.SetIsAccessible(this, isAccessible);

        /// <summary>
        /// Appends a role suffix, so "Close" becomes "Close button".
        /// </summary>
        public void SetAccessibilityLabel(string label) => AccessibilityExtensions.SetAccessibilityLabel(this, $"{label} button");

        public void SetAccessibilityHint(string hint) => AccessibilityExtensions.SetAccessibilityHint(this, hint);

        /// <summary>
        /// Detaches the touch handlers from the overlay when the button is finalized.
        /// </summary>
        ~IconButton()
        {
            TouchObservableView.TouchBegan -= HandleTouchBegan;
            TouchObservableView.TouchEnd   -= HandleTouchEnd;
        }
    }
}

/*
 * Turns a button into a round spinner and back: setting IsAnimating to true calls StartAnimation,
 * which shrinks the inner button into a circle and shows the activity indicator on top of it, and
 * setting it to false calls RevertAnimation, which widens it again. The bindable properties pass
 * their values to the two child views. Text, ButtonStyle, Command and AutomationId go to the
 * button, and ProgressColor goes to the indicator.
 */
using System.Windows.Input;
using DorleVan.Shared.Effects;

namespace DorleVan.Shared.Controls;

public class CircularProgressButton : Grid
{
    /// <summary>
    /// The button the user sees and taps; both animations change its width, corner radius, layout
    /// options and label.
    /// </summary>
    private readonly Button _button;
    private readonly ActivityIndicator _activityIndicator;

    public CircularProgressButton()
    {
        _button = new Button();
        // The size is 44 on iOS and 32 on other platforms. IsRunning is set once here, so showing
        // or hiding the spinner only changes IsVisible.
        _activityIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = (int)(DeviceInfo.Platform == DevicePlatform.iOS ? 44 : 32),
            WidthRequest = (int)(DeviceInfo.Platform == DevicePlatform.iOS ? 44 : 32),
            IsRunning = true,
            IsVisible = false
        };

        // The indicator is added after the button, so it draws on top of it in the same centred
        // cell.
        Children.Add(_button);
        Children.Add(_activityIndicator);
    }

    public void StartAnimation()
    {
        // Needed to work on android
        ViewEffects.SetHasShadow(_button, false);

        // Setting WidthRequest to the current width before switching from Fill to Center stops the
        // button from jumping to the width of its content before the animation starts.
        _button.WidthRequest = Width;
        _button.HorizontalOptions = LayoutOptions.Center;
        // The label becomes a space so no text shows inside the shrinking circle. The Text
        // property keeps its value, and RevertAnimation puts it back.
        _button.Text = " ";

        var animation = new Animation();
        // Both tweens run over the whole animation. For a 300x48 button, the corner radius goes
        // from 0 to 24 and the width from 300 to 48, which ends as a circle 48 wide.
        animation.WithConcurrent(x => _button.CornerRadius = (int)x, 0, _button.Height / 2, null, 0, 1);
        animation.WithConcurrent(x => _button.WidthRequest = (int)x, Width, _button.Height, null, 0, 1);

        _button.Animate("ProgressStartAnimation", animation);

        _activityIndicator.IsVisible = true;
    }

    /// <summary>
    /// Does the reverse of StartAnimation over 250 ms, reading Width and Height when it is called.
    /// The label, the Fill layout and the shadow come back only in the finished callback, so the
    /// text appears after the button is full width again.
    /// </summary>
    public void RevertAnimation()
    {
        var animation = new Animation();
        animation.WithConcurrent(x => _button.CornerRadius = (int)x, _button.Height / 2, 0, null, 0, 1);
        animation.WithConcurrent(x => _button.WidthRequest = (int)x, _button.Height, Width, null, 0, 1);

        _button.Animate("ProgressRevertAnimation", animation, length: 250, finished: (x, y) =>
        {
            _activityIndicator.IsVisible = false;

            _button.HorizontalOptions = LayoutOptions.Fill;

            // Needed to work on android
            ViewEffects.SetHasShadow(_button, true);

            // Uses the current Text, so a label that changed while the spinner was showing is the
            // one that comes back.
            _button.Text = Text;
        });
    }

    #region Properties

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Style ButtonStyle
    {
        get => (Style)GetValue(ButtonStyleProperty);
        set => SetValue(ButtonStyleProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public Color ProgressColor
    {
        get => (Color)GetValue(ProgressColorProperty);
        set => SetValue(ProgressColorProperty, value);
    }

    public bool IsAnimating
    {
        get => (bool)GetValue(IsAnimatingProperty);
        set => SetValue(IsAnimatingProperty, value);
    }

    #endregion
    #region Bindable properties

    /// <summary>
    /// The default is an empty string. Each change is copied straight to the inner button's label,
    /// even while the button is a circle.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text),
        typeof(string),
        typeof(string),
        "",
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (CircularProgressButton)bindable;
                    // A null Text clears the button label.
                    ctrl._button.Text = newValue?.ToString();
                });

    public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create(
        nameof(ButtonStyle),
        typeof(Style),
        typeof(Style),
        null,
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (CircularProgressButton)bindable;
                    ctrl._button.Style = (Style)newValue;
                });

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command),
        typeof(ICommand),
        typeof(ICommand),
        null,
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (CircularProgressButton)bindable;
                    ctrl._button.Command = (ICommand)newValue;
                });

    public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(
        nameof(ProgressColor),
        typeof(Color),
        typeof(Color),
        Colors.White,
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (CircularProgressButton)bindable;
                    ctrl._activityIndicator.Color = (Color)newValue;
                });

    /// <summary>
    /// A change to true starts the shrink and a change to false starts the revert. propertyChanged
    /// runs only when the value differs, so setting true again does not restart the animation.
    /// </summary>
    public static readonly BindableProperty IsAnimatingProperty = BindableProperty.Create(
        nameof(IsAnimating),
        typeof(bool),
        typeof(bool),
        false,
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (CircularProgressButton)bindable;

                    if ((bool)newValue)
                        ctrl.StartAnimation();
                    else
                        ctrl.RevertAnimation();
                });

    /// <summary>
    /// The value is passed to the inner button's AutomationId.
    /// </summary>
    public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(
        nameof(AutomationId),
        typeof(string),
        typeof(string),
        "",
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ctrl = (CircularProgressButton)bindable;
                    ctrl._button.AutomationId = newValue.ToString();
                });

    #endregion
}

/*
 * Wraps a Button and an ActivityIndicator in one grid cell so a bound IsAnimating flag can morph
 * the button into a circle with a spinner and back. Each bindable property's change callback
 * writes straight through to the inner Button or ActivityIndicator, so the wrapper itself renders
 * nothing. Setting IsAnimating to true runs StartAnimation and false runs RevertAnimation. The
 * caller's Text is kept in the bindable property while the button shows no label. RevertAnimation
 * restores that Text only once the revert animation finishes.
 */
using System.Windows.Input;
using DorleVan.UI.Effects;
using Xamarin.Forms;

namespace DorleVan.UI.Controls
{
    public class CircularProgressButton : Grid
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(string), string.Empty,
            BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) =>
            {
                CircularProgressButton circularProgressButton = (CircularProgressButton) bindable;
                circularProgressButton._button.Text = newValue?.ToString();
            });

        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create(
            nameof(ButtonStyle),
            typeof(Style),
            typeof(Style), null,
            BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) =>
            {
                CircularProgressButton circularProgressButton = (CircularProgressButton) bindable;
                circularProgressButton._button.Style = (Style) newValue;
            });

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(ICommand), null,
            BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) =>
            {
                CircularProgressButton circularProgressButton = (CircularProgressButton) bindable;
                circularProgressButton._button.Command = (ICommand) newValue;
            });

        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(
            nameof(ProgressColor),
            typeof(Color),
            typeof(Color), Color.White,
            BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) =>
            {
                CircularProgressButton circularProgressButton = (CircularProgressButton) bindable;
                circularProgressButton._activityIndicator.Color = (Color) newValue;
            });

        public static readonly BindableProperty IsAnimatingProperty = BindableProperty.Create(
            nameof(IsAnimating),
            typeof(bool),
            typeof(bool), false,
            BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) =>
            {
                // The cast is safe because this callback is only registered on
                // CircularProgressButton instances.
                CircularProgressButton circularProgressButton = (CircularProgressButton) bindable;

                // Each change of the bound value triggers exactly one of the two animations.
                // Setting the same value again raises no change, so no animation reruns.
                if ((bool) newValue)
                {
                    circularProgressButton.StartAnimation();
                }
                else
                {
                    circularProgressButton.RevertAnimation();
                }
            });

        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(
            propertyName: nameof(AutomationId),
            returnType: typeof(string),
            declaringType: typeof(string),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var circularProgressButton = (CircularProgressButton) bindable;
                circularProgressButton._button.AutomationId = newValue.ToString();
            });

        /// <summary>
        /// Added before the indicator in the constructor, so it sits beneath the spinner in the
        /// same grid cell.
        /// </summary>
        private readonly Button _button;
        private readonly ActivityIndicator _activityIndicator;

        public CircularProgressButton()
        {
            _button = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // IsRunning stays true for the control's lifetime. Showing and hiding the spinner is
            // done only through IsVisible.
            _activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 32,
                WidthRequest = 32,
                IsRunning = true,
                IsVisible = false
            };

            // Both children go into cell 0,0. The later-added indicator is drawn on top of the
            // button.
            Children.Add(_button);
            Children.Add(_activityIndicator);
        }

        public void StartAnimation()
        {
            // The shadow is turned off while the button is a circle. RevertAnimation's finish
            // callback turns it back on.
            DorleVan.UI.Effects.ViewEffects.SetHasShadow(_button, false);

            // Pinning the width request to the current grid width before switching to Center keeps
            // the button full size. Without it the button would snap to its natural width before
            // shrinking.
            _button.WidthRequest = Width;
            _button.HorizontalOptions = LayoutOptions.Center;
            // Only the inner button's text is cleared. The Text property keeps its value so the
            // revert can restore it.
            _button.Text = "";

            Animation animation = new Animation();
            // Both tracks span the whole 0–1 range of the animation, so corner and width change
            // together. For example, with Width 300 and Height 48, the width goes 300 to 48 and
            // the radius 0 to 24. The result is a 48×48 circle. The int casts truncate, so a
            // height of 45 gives radius 22.
            animation.WithConcurrent(x => _button.CornerRadius = (int) x, 0, _button.Height / 2, null, 0, 1);
            animation.WithConcurrent(x => _button.WidthRequest = (int) x, Width, _button.Height, null, 0, 1);

            // Ticks every 16 ms for 250 ms. The spinner is shown immediately, not when the shrink
            // ends.
            _button.Animate("ProgressStartAnimation", animation, 16, 250, null);

            _activityIndicator.IsVisible = true;
        }

        public void RevertAnimation()
        {
            Animation animation = new Animation();
            // Runs the start tracks in reverse, from the button's current height back to the
            // grid's current width.
            animation.WithConcurrent(x => _button.CornerRadius = (int) x, _button.Height / 2, 0, null, 0, 1);
            animation.WithConcurrent(x => _button.WidthRequest = (int) x, _button.Height, Width, null, 0, 1);
            // The finish callback runs after the 250 ms animation. Until then the spinner stays
            // visible over the growing button.
            _button.Animate("ProgressRevertAnimation", animation, 16, 250, null, (x, y) =>
            {
                _activityIndicator.IsVisible = false;

                _button.HorizontalOptions = LayoutOptions.FillAndExpand;
                DorleVan.UI.Effects.ViewEffects.SetHasShadow(_button, true);

                // Reads the bindable Text at finish time, so a Text set during animation is the
                // one shown.
                _button.Text = Text;
            });
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Style ButtonStyle
        {
            get { return (Style) GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }


        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public Color ProgressColor
        {
            get { return (Color) GetValue(ProgressColorProperty); }
            set { SetValue(ProgressColorProperty, value); }
        }

        public bool IsAnimating
        {
            get { return (bool) GetValue(IsAnimatingProperty); }
            set { SetValue(IsAnimatingProperty, value); }
        }
    }
}

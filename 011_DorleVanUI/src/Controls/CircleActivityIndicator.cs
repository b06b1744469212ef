/*
 * A round 44 by 44 panel holds an activity indicator that stays running, and the panel grows into
 * view or shrinks away. Setting IsRunning to true shows the panel and scales it from 0.2 to 1 over
 * 200 ms. Setting it to false scales the panel back to 0.2 and then hides it. Color is passed to
 * the inner indicator, while IsRunning changes only the panel's visibility and scale.
 */
using System.Threading.Tasks;
using DorleVan.UI.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace DorleVan.UI.Controls
{
    public class CircleActivityIndicator : PancakeView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Color), null, BindingMode.OneWay, null, OnColorChanged);
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(bool), false, BindingMode.OneWay, null, IsRunningChanged);

        private readonly ActivityIndicator _activityIndicator;

        public CircleActivityIndicator()
        {
            HeightRequest = 44;
            WidthRequest = 44;
            BackgroundColor = ColorsDictionary.ButtonPrimaryBackground;
            // Half of the 44 height gives a radius of 22, which turns the square panel into a
            // circle.
            CornerRadius = (float)HeightRequest / 2;
            // The panel starts at the shrunken scale that AnimateInAsync grows from, so the first
            // show animates from 0.2 to 1.
            Scale = 0.2;
            IsVisible = false;

            Shadow = new DropShadow
            {
                Offset = new Point(1, 1),
                BlurRadius = Device.RuntimePlatform == Device.iOS ? 2 : 4
            };

            _activityIndicator = new ActivityIndicator
            {
                Margin = new Thickness(8),
                Color = ColorsDictionary.ButtonPrimaryText,
                IsRunning = true
            };

            Content = _activityIndicator;
        }

        public Task AnimateInAsync()
        {
            // The view is made visible before scaling, otherwise the grow animation would run on a
            // hidden view.
            IsVisible = true;

            return this.ScaleTo(1, 200);
        }

        public async Task AnimateOutAsync()
        {
            await this.ScaleTo(0.2, 200);

            // The view is hidden only after the shrink finishes, so the animation can be seen; the
            // scale stays at 0.2 for the next show.
            IsVisible = false;
        }
        
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }
        
        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CircleActivityIndicator)bindable)._activityIndicator.Color = (Color)newValue;
        }

        private static async void IsRunningChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CircleActivityIndicator) bindable;

            // Neither animation is awaited, so the property change returns at once.
            if ((bool) newValue)
            {
                _ = control.AnimateInAsync();
            }
            else
            {
                _ = control.AnimateOutAsync();
            }
        }
    }
}

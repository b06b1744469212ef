/*
 * A circular busy indicator: a Border that is 44 wide and tall on iOS and 40 elsewhere, rounded
 * into a circle around an ActivityIndicator that is always spinning. The IsRunning property
 * controls visibility. Its change callback starts a scale-up when the value becomes true and a
 * scale-down-then-hide when it becomes false. The Color property passes its value straight to the
 * inner indicator.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using DorleVan.UI.Resources;

namespace DorleVan.Shared.Controls;

public class CircleActivityIndicator : Border
{
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(
        "Color",
        typeof(Color),
        typeof(Color),
        propertyChanged: (bindable, oldValue, newValue) => ((CircleActivityIndicator)bindable)._activityIndicator.Color = (Color)newValue);

    public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(
        "IsRunning",
        typeof(bool),
        typeof(bool),
        false,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            // The animation task is passed to Ignore rather than awaited, so the setter returns
            // before the animation ends, and a quick toggle can start one animation while another
            // is still running.
            if ((bool)newValue)
            {
                ((CircleActivityIndicator)bindable).AnimateInAsync().Ignore();
            }
            else
            {
                ((CircleActivityIndicator)bindable).AnimateOutAsync().Ignore();
            }
        });
    private readonly ActivityIndicator _activityIndicator;

    public CircleActivityIndicator()
    {
        HeightRequest = DeviceInfo.Platform == DevicePlatform.iOS ? 44 : 40;
        WidthRequest = DeviceInfo.Platform == DevicePlatform.iOS ? 44 : 40;
        BackgroundColor = ColorsDictionary.ButtonPrimaryBackground;
        // CornerRadius is half the height: 22 on iOS and 20 elsewhere. With equal width and
        // height, that turns the rounded rectangle into a circle.
        StrokeShape = new RoundRectangle {
            CornerRadius = (float)(HeightRequest / 2),
        };
        IsVisible = false;
        Shadow = new Shadow
        {
            Offset = new Point(1, 1),
            Opacity = 0.3f
        };

        _activityIndicator = new ActivityIndicator();
        _activityIndicator.HeightRequest = 28;
        _activityIndicator.WidthRequest = 28;
        _activityIndicator.Color = ColorsDictionary.ButtonPrimaryText;
        // The inner spinner runs for the control's whole life; the control is shown and hidden
        // through the Border's visibility and scale instead.
        _activityIndicator.IsRunning = true;

        Content = _activityIndicator;
    }

    public async Task AnimateInAsync()
    {
        try
        {
            IsVisible = true;
            await this.ScaleTo(1, 200);
        }
        catch (Exception)
        {
            // If the animation throws, the end state is set directly, so the control still ends up
            // shown at full size.
            Scale = 1;
        }
    }

    public async Task AnimateOutAsync()
    {
        try
        {
            await this.ScaleTo(0.2f, 200);
            IsVisible = false;
        }
        catch (Exception)
        {
            // On failure the control is still hidden and left at the same 0.2 scale the animation
            // would have reached.
            IsVisible = false;
            Scale = 0.2f;
        }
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
}

using CarouselView.Abstractions;
using Genesis.Logging;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace DorleVan.Shared.Extensions;

[Preserve(AllMembers = true)]
[AcceptEmptyServiceProvider]
public static class ControlExtensions
{
    /// <summary>
    /// Hides or shows the control with animation.
    /// </summary>
    /// <param name="this"></param>
    /// <param name="isVisible"></param>
    /// <param name="length"></param>
    public static async Task AnimateVisibilityAsync(this View @this, bool isVisible,
        uint length = 250)
    {
        // Shown views become visible before fading in, and hidden ones fade out first, so the fade
        // can be seen both ways.
        if (isVisible)
        {
            @this.IsVisible = true;
            await @this.FadeTo(1, length);
        }
        else
        {
            await @this.FadeTo(0, length);
            @this.IsVisible = false;
        }
    }

    /// <summary>
    /// Wrapper around MVVMCross CarouselView bug, where the index can be out of range which
    /// triggers an exception.
    /// </summary>
    /// <param name="this">View with Position property.</param>
    /// <param name="position">New position of the carousel.</param>
    public static void SetPositionSafe(this CarouselViewControl @this, int position)
    {
        try
        {
            @this.Position = position;
        }
        catch (Exception ex)
        {
            LoggerService.GetLogger("ControlExtensions")
                .Warn(ex, "Setting carousel's Position failed: ");
        }
    }

    public static async Task FadeToDelayed(this View @this, double opacity, TimeSpan delay,
        uint length = 250, Easing? easing = null)
    {
        // Waits the delay before the fade starts; nothing cancels the wait.
        await Task.Delay(delay);
        await @this.FadeTo(opacity, length, easing);
    }

    /// <summary>
    /// Sets a value to a bindable property with handling exceptions. If something fails,
    /// Xamarin.Forms sometimes doesn't properly catch exceptions so this extension is used to avoid
    /// that.
    /// </summary>
    /// <param name="this"></param>
    /// <param name="property"></param>
    /// <param name="value"></param>
    public static void SetValueSafe(this View @this, BindableProperty property,
        object value)
    {
        try
        {
            @this.SetValue(property, value);
        }
        catch (Exception exception)
        {
            // Failures are written to the console only and the value stays unchanged.
            Console.WriteLine(
                $"Exception caught at view.SetValue(): {exception.Message}\n{exception.StackTrace}");
        }
    }

    /// <summary>
    /// Unloads WebView, releasing all the memory it holds.
    /// </summary>
    /// <param name="this"></param>
    public static void Unload(this WebView @this)
    {
        // An empty HTML page replaces the current content so the previous page can be released.
        @this.Source = new HtmlWebViewSource { Html = "<html></html>" };
    }
}

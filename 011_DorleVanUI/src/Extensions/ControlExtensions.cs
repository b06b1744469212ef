/*
 * Extension helpers pair fade animations with visibility changes and wrap view setters so that
 * exceptions are caught instead of reaching the caller.
 */
using System;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace DorleVan.UI.Extensions
{
    public static class ControlExtensions
    {
        public static async Task AnimateVisibilityAsync(this View @this, bool isVisible, uint length = 250)
        {
            // When showing, the view becomes visible before the fade to 1; when hiding, it fades
            // to 0 first and only then is hidden, so both fades can be seen.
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
        
        public static void SetPositionSafe(this CarouselViewControl @this, int position)
        {
            try
            {
                @this.Position = position;
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        
        public static async Task FadeToDelayed(this View @this, double opacity, TimeSpan delay, uint length = 250, Easing easing = null)
        {
            // The fade begins only after the full delay, so a 500 ms delay with a 250 ms fade ends
            // after 750 ms.
            await Task.Delay(delay);

            await @this.FadeTo(opacity, length, easing);
        }

        public static void SetValueSafe(this View @this, BindableProperty property, object value)
        {
            try
            {
                @this.SetValue(property, value);
            }
            catch (Exception e)
            {
                // Unlike the other safe setters here, this one writes the failure to the console
                // instead of dropping it silently.
                System.Console.WriteLine("Exception caught at view.SetValue(): " + e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Forcefully stops the current WebView
        /// </summary>
        public static void Unload(this WebView @this)
        {
            // Replacing the source with an empty HTML page makes the WebView drop whatever page it
            // was showing.
            @this.Source = new HtmlWebViewSource { Html = "<html></html>" };
        }
    }
}

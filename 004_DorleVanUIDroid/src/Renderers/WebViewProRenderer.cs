/*
 * Extends the stock Xamarin.Forms WebView renderer for WebViewPro elements by swapping in a
 * WebViewProWebViewClient and wiring extra behavior onto the native WebView. After each page
 * finishes, it injects dark mode helper script where the page has no Tailwind dark mode, applies
 * dark mode and text selection through JavaScript, and reports load state and back/forward
 * availability. Scroll movement is reported to the element by direction. Property changes for
 * zoom, selection, dark mode, auth and user agent are applied to the live WebView.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Webkit;
using DorleVan.Models.CustomEventArgs;
using DorleVan.Models.Device;
using DorleVan.UI.Controls;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Platform;
using Splat;
using ScrolledEventArgs = DorleVan.Models.CustomEventArgs.ScrolledEventArgs;

namespace DorleVan.UI.Droid.Renderers
{
    public sealed class WebViewProRenderer : WebViewRenderer
    {
        WebViewPro _webViewPro;
        WebViewProWebViewClient _webViewClient;

        public WebViewProRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // Nothing is set up when the element is being removed; the cast assumes every element
            // given to this renderer is a WebViewPro.
            if (e.NewElement == null) return;
            _webViewPro = (WebViewPro)Element;

            // This client replaces the one set by the base renderer, since a WebView holds a
            // single client; page completion arrives through PageLoadFinished.
            _webViewClient = new WebViewProWebViewClient(_webViewPro)
            {
                ShouldValidateSSL = true,
                ShouldIntercept = _webViewPro.ShouldInterceptFunc
            };
            _webViewClient.PageLoadFinished += OnPageLoadFinished;

            WebViewExtensions.Initialize(Control);
            Control.SetWebViewClient(_webViewClient);

            // Returning true consumes the long press, blocking native text selection while
            // IsTextSelectable is false.
            Control.SetOnLongClickListener(new Func<Android.Views.View, bool>((x) => _webViewPro.IsTextSelectable == false));

            Control.ScrollChange += OnScrollChanged;

            // The default agent is saved on the element before the device agent is appended after
            // a semicolon and a space.
            _webViewPro.UserAgent = Control.Settings.UserAgentString;
            Control.Settings.UserAgentString = _webViewPro.UserAgent + "; " + GetTordeniaUserAgent();

            // Both run after the client is in place, so the authorized page loads through it.
            LoadAuthorizedUrlIfNeeded();
            SetTextZoomIfNeeded();
        }

        private void LoadAuthorizedUrlIfNeeded()
        {
            if (_webViewPro.AuthorizedUrl != null)
            {
                // The token goes in an Authorization header as the word Token, a space, then the
                // token.
                Control.LoadUrl(_webViewPro.AuthorizedUrl, new System.Collections.Generic.Dictionary<string, string> { { "Authorization", "Token " + _webViewPro.AuthToken } });
            }
        }

        private void SetTextZoomIfNeeded()
        {
            // WebView text zoom is a percentage that defaults to 100, so the setting is touched
            // only when the element asks for another size.
            if (_webViewPro.TextZoom != 100)
            {
                SetTextZoom(_webViewPro.TextZoom);
            }
        }

        private void SetTextZoom(int textZoom)
        {
            Control.Settings.TextZoom = textZoom;
        }

        static string GetTordeniaUserAgent()
        {
            return Locator.Current.GetService<DeviceInfo>().UserAgent;
        }

        /// <summary>
        /// Each property is applied to the live page at once, without reloading, except auth
        /// changes, which start a new authorized load when a URL is set.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == WebViewPro.TextZoomProperty.PropertyName)
            {
                SetTextZoom(_webViewPro.TextZoom);
            }
            else if (e.PropertyName == WebViewPro.IsTextSelectableProperty.PropertyName)
            {
                SetIsTextSelectable(_webViewPro.IsTextSelectable);
            }
            else if (e.PropertyName == WebViewPro.IsDarkModeEnabledProperty.PropertyName)
            {
                SetDarkModeEnabled(_webViewPro.IsDarkModeEnabled);
            }
            else if (
                e.PropertyName == WebViewPro.AuthorizedUrlProperty.PropertyName ||
                e.PropertyName == WebViewPro.AuthTokenProperty.PropertyName)
            {
                LoadAuthorizedUrlIfNeeded();
            }
            else if (e.PropertyName == WebViewPro.CustomUserAgentProperty.PropertyName)
            {
                Control.Settings.UserAgentString = _webViewPro.CustomUserAgent;
            }
        }

        /// <summary>
        /// The flag is applied inside the page by script, separately from the long-press listener.
        /// </summary>
        private void SetIsTextSelectable(bool isSelectable)
        {
            Control.EvaluateJavascript(JavaScriptSnippets.SetIsTextSelectable(isSelectable), null);
        }

        /// <summary>
        /// Pages marked as supporting Tailwind CSS dark mode get the Tailwind snippet and all
        /// others get the generic one; no result is read back.
        /// </summary>
        private void SetDarkModeEnabled(bool isEnabled)
        {
            if (_webViewPro.SupportsTailwindCssDarkMode)
            {
                Control.EvaluateJavascript(
                    JavaScriptSnippets.SetDarkModeViaTailwindCssEnabled(isEnabled),
                    null
                );
            }
            else
            {
                Control.EvaluateJavascript(
                    JavaScriptSnippets.SetDarkModeEnabled(isEnabled),
                    null
                );
            }
        }

        /// <summary>
        /// Dark mode and text selection are reapplied on every load because each new page starts
        /// without them. The helper script is injected before dark mode is applied, and both happen
        /// before the element hears that the page finished.
        /// </summary>
        private void OnPageLoadFinished(object sender, EventArgs e)
        {
            InjectDarkModeJavascriptIfNeeded();
            SetDarkModeEnabledIfNeeded();
            SetIsTextSelectable(_webViewPro.IsTextSelectable);
            _webViewPro.OnPageLoadFinished();
            _webViewPro.OnCanGoBackChanged(Control.CanGoBack());
            _webViewPro.OnCanGoForwardChanged(Control.CanGoForward());
        }

        void InjectDarkModeJavascriptIfNeeded()
        {
            if (!_webViewPro.SupportsTailwindCssDarkMode)
            {
                // Defines global page functions: setDarkModeEnabled recolors html and body
                // backgrounds, the text of common block tags, and link colors by rescaling each
                // element's computed luminosity into a target range. For dark mode a white
                // background (luminosity 1) maps to 0.05 + 0.1 × 1 = 0.15, scaling each channel to
                // 255 × 0.15 ≈ 38, giving #262626. Pure black text, with luminosity 0, is set
                // straight to gray at maxLum, which is 255 for dark mode, giving #FFFFFF. Only the
                // first three numbers of a computed color are read, so alpha is dropped.
                Control.EvaluateJavascript(@"
          function setDarkModeEnabled(isEnabled) {
            const backgroundMinLum = isEnabled ? 0.05 : 0.95;
            const backgroundMaxLum = isEnabled ? 0.15 : 1;
            const textMinLum = isEnabled ? 0.9 : 0;
            const textMaxLum = isEnabled ? 1 : 0.1;

            shiftBackgroundColor('html', backgroundMinLum, backgroundMaxLum)
            shiftBackgroundColor('body', backgroundMinLum, backgroundMaxLum)
            shiftTextColor('body', textMinLum, textMaxLum);
            shiftTextColor('article', textMinLum, textMaxLum);
            shiftTextColor('div', textMinLum, textMaxLum);
            shiftTextColor('p', textMinLum, textMaxLum);
            shiftTextColor('h1', textMinLum, textMaxLum);
            shiftTextColor('h2', textMinLum, textMaxLum);
            shiftTextColor('h3', textMinLum, textMaxLum);
            shiftTextColor('h4', textMinLum, textMaxLum);
            shiftTextColor('h5', textMinLum, textMaxLum);
            shiftTextColor('h6', textMinLum, textMaxLum);
            setTextColor('a', isEnabled ? '#6497FF' : '#0000ee');
          }

          function shiftBackgroundColor(tag, minLum, maxLum) {
            for(const element of document.getElementsByTagName(tag) ) {
              const color = rgbStringAsHex(window.getComputedStyle(element).backgroundColor);
              element.style.backgroundColor = shiftLuminosity(color, minLum, maxLum);
            }
          }

          function shiftTextColor(tag, minLum, maxLum) {
            for(const element of document.getElementsByTagName(tag) ) {
              const color = rgbStringAsHex(window.getComputedStyle(element).color);
              element.style.color = shiftLuminosity(color, minLum, maxLum);
            }
          }

          function setTextColor(tag, colorHex) {
            for(const element of document.getElementsByTagName(tag) ) {
              element.style.color = colorHex;
            }
          }

          function shiftLuminosity(colorHex, minLum, maxLum) {
            let [r, g, b] = hexToRgb(colorHex);
            
            // Normalize the RGB values to 0-1
            r /= 255;
            g /= 255;
            b /= 255;

            // Calculate current luminosity
            const currentLuminosity = 0.2126 * r + 0.7152 * g + 0.0722 * b; 

            // If the current luminosity is very close to zero (almost black), directly set to gray
            if (currentLuminosity === 0) {
              const grayValue = Math.round(maxLum * 255);
              return rgbToHex(grayValue, grayValue, grayValue);
            }

            // shift luminosity between min and max
            const newLuminosity = minLum + (maxLum - minLum) * currentLuminosity;

            // Determine the scaling factor
            const scaleFactor = newLuminosity / currentLuminosity;

            // Apply the scaling factor to the RGB components
            r = Math.min(Math.max(r * scaleFactor, 0), 1);
            g = Math.min(Math.max(g * scaleFactor, 0), 1);
            b = Math.min(Math.max(b * scaleFactor, 0), 1);

            // Convert back to 0-255 range and round to the nearest integer
            r = Math.round(r * 255);
            g = Math.round(g * 255);
            b = Math.round(b * 255);

            return rgbToHex(r, g, b);
          }

          function hexToRgb(hex) {
            const bigint = parseInt(hex.slice(1), 16);
            const r = (bigint >> 16) & 255;
            const g = (bigint >> 8) & 255;
            const b = bigint & 255;
            return [r, g, b];
          }

          function rgbToHex(r, g, b) {
            return '#' + ((1 << 24) + (r << 16) + (g << 8) + b).toString(16).slice(1).toUpperCase();
          }

          function rgbStringAsHex(rgbString) {
            // rgbString looks like e.g. 'rgb(10, 10, 10)'
            const matches = rgbString.match(/\d+/g);    

            if (matches) {
              const r = parseInt(matches[0]);
              const g = parseInt(matches[1]);
              const b = parseInt(matches[2]);

              return rgbToHex(r, g, b);
            } else {
              return rgbString;
            }
          }
        ", null);
            }
        }

        /// <summary>
        /// Only enabling is pushed after load; a freshly loaded page is left as it arrives when
        /// dark mode is off.
        /// </summary>
        void SetDarkModeEnabledIfNeeded()
        {
            if (_webViewPro.IsDarkModeEnabled)
            {
                SetDarkModeEnabled(true);
            }
        }

        /// <summary>
        /// Each axis is compared on its own, so a diagonal move raises two events and an unchanged
        /// position raises none; a rising ScrollX is reported as Left and a falling one as Right.
        /// </summary>
        private void OnScrollChanged(object sender, Android.Views.View.ScrollChangeEventArgs e)
        {
            if (e.ScrollY > e.OldScrollY)
            {
                _webViewPro.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY, ScrollDirection.Down));
            }

            if (e.ScrollY < e.OldScrollY)
            {
                _webViewPro.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY, ScrollDirection.Up));
            }

            if (e.ScrollX > e.OldScrollX)
            {
                _webViewPro.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY, ScrollDirection.Left));
            }

            if (e.ScrollX < e.OldScrollX)
            {
                _webViewPro.OnScrolled(new ScrolledEventArgs(e.ScrollX, e.ScrollY, ScrollDirection.Right));
            }
        }

        /// <summary>
        /// Loading is stopped and the handlers are removed, so the client and WebView stop calling
        /// into this renderer; the client is disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Control != null)
            {
                Control.StopLoadingSafe();
                Control.ScrollChange -= OnScrollChanged;
            }
            if (_webViewClient != null)
            {
                _webViewClient.PageLoadFinished -= OnPageLoadFinished;
                _webViewClient.Dispose();
            }
        }
    }
}

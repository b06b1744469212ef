/*
 * Shows a cover's details in a WebView. The constructor builds the view model from the cover and
 * an optional authorization, loads the XAML, then wraps the cover's Info text in an HTML page
 * styled with the app's colours and a font size derived from the platform's medium size. When
 * build settings enable the custom font, a font rule is added to that page. The WebView fades in
 * once the page has loaded.
 */
using System;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;
using Splat;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoverDetailView : ContentViewBase<ICoverDetailViewModel>
    {
        public CoverDetailView(Cover cover, EditionAuthorizeResponse authorization = null)
        {
            ViewModel = new CoverDetailViewModel(cover, authorization);

            InitializeComponent();

            // WebView is a named element created by InitializeComponent, so this assignment has to
            // come after it.
            WebView.Source = CreateHtmlSource(cover.Info);
        }

        private HtmlWebViewSource CreateHtmlSource(string text)
        {
            var appSettingsRepository = Locator.Current.GetService<IAppSettingsRepository>();
            // If Medium resolves to 17, the body text is set to 15px.
            var size = Device.GetNamedSize(NamedSize.Medium, this) - 2;
            // Doubled braces produce literal CSS braces in the interpolated string, and the
            // colours are written as hex RGB.
            var html = $@"
                <html>
                    <head>
                        <style>
                            body {{
                                background: {DorleVan.UI.Resources.ColorsDictionary.KioskBackground.ToHexRgbString()};
                                font-size: {size}px;
                                font-family: HelveticaNeue-Light, sans-serif-light;
                                line-height: 1.3em;
                                color: {DorleVan.UI.Resources.ColorsDictionary.KioskText.ToHexRgbString()};
                                padding-top: 16px;
                                padding-bottom: 16px;
                            }}
                            a {{
                                color: {DorleVan.UI.Resources.ColorsDictionary.ButtonPrimaryBackground.ToHexRgbString()};
                            }}
                        </style>
                        <meta name=""viewport"" content=""initial-scale=1"">
                    </head>
                    <body>{text}</body>
                </html>";

            if (appSettingsRepository.BuildSettings.IsCustomFontEnabled)
            {
                // iOS loads the font from a relative path, while Android uses the android_res URL
                // scheme.
                var css = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS ? "Fonts/custom.ttf" : "file:///android_res/font/custom.ttf";
                // Inserting the rule just before the closing style tag places it last in the
                // stylesheet, so its html and body font-family wins over the earlier body rule.
                html = html.Replace("</style>", $"@font-face {{ font-family: custom; src: url('{css}') }} html, body {{ font-family: custom, Arial, Helvetica, sans-serif;}}</style>");
            }

            return new HtmlWebViewSource { Html = html };
        }

        private async void OnPageLoadFinished(object sender, EventArgs e)
        {
            // Animates the WebView's opacity to 1 over the default duration.
            await WebView.FadeTo(1);
        }
    }
}

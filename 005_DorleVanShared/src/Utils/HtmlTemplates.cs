/*
 * Builds HTML strings for web views. One method adds the custom font rule to existing style
 * blocks. Two others wrap text in a full page styled with theme colors and a font size derived
 * from the platform's medium named size.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using DorleVan.UI.Resources;

namespace DorleVan.Shared.Utils
{
    public static class HtmlTemplates
    {
        public static string InjectCustomFont(string html)
        {
            // These are the same font paths WebViewFontAdjustor uses. The rule is appended before
            // every </style>, and HTML without a </style> is returned unchanged.
            var path = DeviceInfo.Platform == DevicePlatform.iOS ? "Fonts/custom.ttf" : "file:///android_res/font/custom.ttf";

            return html.Replace(
                "</style>",
                "@font-face { font-family: custom; src: url('" + path + "') } html, body { font-family: custom, Arial, Helvetica, sans-serif;}</style>"
            );
        }

        public static string CoverDetail(string text)
        {
            // The size is two below the medium named size, while the chatbot template uses one
            // below. The text goes into the body as raw HTML, so any markup in it is rendered.
            var fontSize = Device.GetNamedSize(NamedSize.Medium, Application.Current) - 2;

            // Braces are doubled because this is an interpolated string, where single braces would
            // be read as C# expressions.
            return $@"<html>
    <head>
        <style>
            body {{
                background: {ColorsDictionary.KioskBackground.ToHex()};
                font-size: {fontSize}px;
                font-family: HelveticaNeue-Light, sans-serif-light;
                line-height: 1.3em;
                color: {ColorsDictionary.KioskText.ToHex()};
                padding-top: 16px;
                padding-bottom: 16px;
            }}
            a {{
                color: {ColorsDictionary.ButtonPrimaryBackground.ToHex()};
            }}
        </style>
        <meta name=""viewport"" content=""initial-scale=1"">
    </head>
    <body>{text}</body>
</html>";
        }

        public static string ChatbotInfoMessage(string text)
        {
            var fontSize = Device.GetNamedSize(NamedSize.Medium, Application.Current) - 1;
            // Flex centering on a full-height body places the message in the middle of the view.
            return $@"<html>
    <head>
        <style>
            body {{
                background: {ColorsDictionary.KioskBackground.ToHex()};
                font-size: {fontSize}px;
                font-family: HelveticaNeue-Light, sans-serif-light;
                line-height: 1.3em;
                color: {ColorsDictionary.KioskText.ToHex()};
                padding: 16px;
                height: 100%;
                display: flex;
                justify-content: center;
                align-items: center;
                text-align: center;
            }}
            a {{
                color: {ColorsDictionary.ButtonPrimaryBackground.ToHex()};
            }}
        </style>
        <meta name=""viewport"" content=""initial-scale=1"">
    </head>
    <body>{text}</body>
</html>";
        }
    }
}

/*
 * Turns strings into Android styled text by parsing them as HTML. Helpers first wrap text in an
 * underline tag or rewrite bracketed text-and-link pairs into anchor tags.
 */
using Android.Text;
using System;
using System.Linq;
using DorleVan.Models;
using DorleVan.UI.Droid.ViewUtils;

namespace System
{
    public static class StringExtensions
    {
        public static Java.Lang.ICharSequence ToHtmlFormattedText(this string text)
        {
            // The overload that takes flags only exists from Nougat on, so older devices use the
            // single-argument form.
            if (UiUtils.IsDeviceVersionBelowNougat())
            {
                return Html.FromHtml(text);
            }

            return Html.FromHtml(text, FromHtmlOptions.ModeCompact);
        }

        public static Java.Lang.ICharSequence ToHyperLinkFormattedText(this string html)
        {
            // Each pair's full "[text](link)" substring is replaced, e.g. "[Docs](x)" becomes an
            // anchor with href x and text Docs.
            var formattedHtml = HyperLink.ExtractTextAndLinks(html)
                                         .Item2
                                         .Aggregate(html, (current, link) => current.Replace($"[{link.Text}]({link.Link})", $"<a href=\"{link.Link}\">{link.Text}</a>"));

            return formattedHtml.ToHtmlFormattedText();
        }

        public static Java.Lang.ICharSequence ToUnderlineFormattedText(this string text)
        {
            return $"<u>{text}</u>".ToHtmlFormattedText();
        }
    }
}

/*
 * Turns strings into styled Android character sequences: HTML is parsed in compact mode, bracketed
 * links become anchor tags first, and underlining wraps text in u tags.
 */
using System.Linq;
using Android.Text;
using Java.Lang;
using DorleVan.Shared.Models;

namespace System;

public static class StringExtensions
{
    public static ICharSequence ToHtmlFormattedText(this string text)
    {
        ICharSequence result;
        result = Html.FromHtml(text, FromHtmlOptions.ModeCompact)!;
        return result;
    }

    public static ICharSequence ToHyperLinkFormattedText(this string html)
    {
        var data = HyperLink.ExtractTextAndLinks(html);

        // Each extracted link is folded in turn, replacing every exact [Text](Link) occurrence
        // with an anchor, so markup that differs from that form stays as plain text.
        var updated = data.Item2.Aggregate(html,
            (current, link) =>
                current.Replace($"[{link.Text}]({link.Link})",
                    $"<a href=\"{link.Link}\">{link.Text}</a>"));

        return updated.ToHtmlFormattedText();
    }
    
    public static ICharSequence ToUnderlineFormattedText(this string text)
    {
        return ("<u>" + text + "</u>")
            .ToHtmlFormattedText();
    }

}

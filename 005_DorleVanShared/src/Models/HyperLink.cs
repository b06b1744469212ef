/*
 * Turns Markdown-style links written as [text](url) into plain text, plus a list of link records
 * that give each link's text, target and start index in the returned text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DorleVan.Shared.Models
{
    public class HyperLink
    {
        private HyperLink(string text, string link, int start)
        {
            Text = text;
            Link = link;
            Start = start;
        }
        public string Text { get; }
        public string Link { get; }
        public int Start { get; }

        public static (string processedRawText, IEnumerable<HyperLink> Links) ExtractTextAndLinks(string rawText)
        {
            if (string.IsNullOrEmpty(rawText))
            {
                return ("", new List<HyperLink>());
            }

            var hyperLinks = new List<HyperLink>();
            // Group 1 is any run of characters other than ']'; group 2 stops at whitespace, '^' or
            // ')'.
            var matches = Regex.Matches(rawText, @"\[([^]]*)\]\(([^\s^\)]*)\)", RegexOptions.IgnoreCase);
            for (var i = 0; i < matches.Count; i++)
            {
                var m = matches[i];
                var fullMatch = m.Groups[0].Value;
                var text = m.Groups[1].Value;
                var link = m.Groups[2].Value;
                // Example: "See [docs](x) now" gives start 4 and the text "See docs now". Each
                // match is searched for in the already rewritten text, so every Start indexes the
                // returned string.
                var start = rawText.IndexOf(fullMatch, System.StringComparison.CurrentCultureIgnoreCase);
                if (start > -1)
                {
                    rawText = rawText.Substring(0, start) + text + rawText.Substring(start + fullMatch.Length);
                    hyperLinks.Add(new HyperLink(text, link, start));
                }
            }

            return (rawText, hyperLinks);
        }
    }
}

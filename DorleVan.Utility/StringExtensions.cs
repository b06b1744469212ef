// Replacement of the project's own missing DorleVan.Utility library: the string and value extensions, written from its callers.
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Maui.Accessibility;
using Newtonsoft.Json;

namespace System
{
    public static class StringExtensions
    {
        private static readonly Regex TagRegex = new("<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex ScriptOrStyleRegex = new("<(script|style)[^>]*>.*?</\\1>", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex WhitespaceRegex = new("\\s+", RegexOptions.Compiled);

        /// <summary>
        /// string.Format with this string as the format.
        /// </summary>
        public static string WithParams(this string format, params object[] args) =>
            string.Format(format, args);

        public static bool EqualsSafe(this string value, string other) =>
            string.Equals(value, other);

        public static bool EqualsSafe(this object value, object other) =>
            Equals(value, other);

        public static bool StartsWithSafe(this string value, string prefix) =>
            value != null && prefix != null && value.StartsWith(prefix, StringComparison.Ordinal);

        /// <summary>
        /// At most maxLength characters.
        /// </summary>
        public static string Truncate(this string value, int maxLength) =>
            value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);

        /// <summary>
        /// The rest of the string from startIndex on; empty if startIndex is past its end.
        /// </summary>
        public static string SubstringToEnd(this string value, int startIndex) =>
            value == null ? null : startIndex >= value.Length ? string.Empty : value.Substring(Math.Max(0, startIndex));

        /// <summary>
        /// An excerpt of at most length characters with the first match of the word in its middle,
        /// or the start of the text if the word is not in it.
        /// </summary>
        public static string TruncateAroundWord(this string text, string word, int length)
        {
            if (text == null || text.Length <= length)
            {
                return text;
            }

            int index = string.IsNullOrEmpty(word) ? -1 : text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            int start = index < 0 ? 0 : index + word.Length / 2 - length / 2;
            start = Math.Max(0, Math.Min(start, text.Length - length));
            return text.Substring(start, length);
        }

        /// <summary>
        /// The string cut into pieces of at most maxLength characters.
        /// </summary>
        public static IEnumerable<string> Split(this string value, int maxLength)
        {
            for (int i = 0; i < value.Length; i += maxLength)
            {
                yield return value.Substring(i, Math.Min(maxLength, value.Length - i));
            }
        }

        public static string StripHTML(this string html) =>
            html == null ? null : TagRegex.Replace(html, string.Empty);

        /// <summary>
        /// Plain text to read aloud: scripts, styles and tags removed, entities decoded, white space
        /// collapsed.
        /// </summary>
        public static string PrepareForTTS(this string html)
        {
            if (html == null)
            {
                return null;
            }

            string text = ScriptOrStyleRegex.Replace(html, " ");
            text = WebUtility.HtmlDecode(TagRegex.Replace(text, " "));
            return WhitespaceRegex.Replace(text, " ").Trim();
        }

        public static string WithEndingSlash(this string value) =>
            value.EndsWith("/") ? value : value + "/";

        /// <summary>
        /// Has the screen reader read the text out.
        /// </summary>
        public static void AnnounceText(this string text) =>
            SemanticScreenReader.Default.Announce(text);

        /// <summary>
        /// A byte count as text, e.g. 2048 gives "2 KB".
        /// </summary>
        public static string ToFileSize(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return $"{Math.Round(size, 1):0.#} {units[unit]}";
        }

        public static string ToJsonString(this object value) =>
            JsonConvert.SerializeObject(value);

        public static bool NearlyEquals(this float value, float other) =>
            Math.Abs(value - other) < 0.0001f;

        public static bool NearlyEquals(this double value, double other) =>
            Math.Abs(value - other) < 0.0001;
    }
}

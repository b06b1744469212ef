// Replacement of the project's own missing DorleVan.Utility library: MailtoParser, written from its callers.
using Microsoft.Maui.ApplicationModel.Communication;

namespace DorleVan.Utility
{
    public static class MailtoParser
    {
        /// <summary>
        /// The message of a mailto: link: recipients before the '?', then subject, body, cc and bcc
        /// from the query. Throws a FormatException for anything but a mailto: link.
        /// </summary>
        public static EmailMessage Parse(string mailto)
        {
            // The prefix is matched case-insensitively, so "MAILTO:" passes; a null input also
            // ends in a FormatException.
            if (mailto == null || !mailto.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException($"Not a mailto link: {mailto}");
            }

            string value = mailto.Substring("mailto:".Length);
            int queryStart = value.IndexOf('?');
            string recipients = queryStart < 0 ? value : value.Substring(0, queryStart);
            string query = queryStart < 0 ? string.Empty : value.Substring(queryStart + 1);

            // To is filled from the part before the '?' first, so that a "to" key in the query can
            // add to it.
            var message = new EmailMessage { To = SplitAddresses(recipients) };
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair without '=' keeps its whole text as key and gets empty text.
                int separator = pair.IndexOf('=');
                string key = separator < 0 ? pair : pair.Substring(0, separator);
                string text = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(separator + 1));
                // Keys match case-insensitively; unknown keys are skipped.
                switch (key.ToLowerInvariant())
                {
                    case "subject":
                        message.Subject = text;
                        break;
                    case "body":
                        message.Body = text;
                        break;
                    // Query recipients are appended to those before the '?', while a repeated
                    // subject, body, cc or bcc replaces the earlier value.
                    case "to":
                        message.To.AddRange(SplitAddresses(text));
                        break;
                    case "cc":
                        message.Cc = SplitAddresses(text);
                        break;
                    case "bcc":
                        message.Bcc = SplitAddresses(text);
                        break;
                }
            }

            return message;
        }

        private static List<string> SplitAddresses(string value) =>
            Uri.UnescapeDataString(value)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
    }
}

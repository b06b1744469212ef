/*
 * Opens the platform's email composer through Xamarin.Essentials, building an EmailMessage from a
 * subject, body and recipients as plain text or HTML, or from a parsed mailto URL. Every path ends
 * in ComposeAsync, and errors caught there or while parsing are shown to the user as a default
 * error dialog instead of being rethrown.
 */
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Localization;
using DorleVan.Utility;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DorleVan.Services.Email
{
    public sealed class EmailService : IEmailService
    {
        private readonly IUserInteractionService _userInteractionService;

        public EmailService(IUserInteractionService userInteractionService)
            => _userInteractionService = userInteractionService;

        /// <summary>
        /// An exception thrown while the composer call is being started is turned into an error
        /// dialog, and that dialog's task is returned in place of the composer's.
        /// </summary>
        public Task ComposeAsync(EmailMessage message)
        {
            try
            {
                return Xamarin.Essentials.Email.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                return _userInteractionService.ShowErrorDialogAsync(Translations.error_default, ex);
            }
        }

        public Task ComposePlainAsync(string subject = null, string body = null, string to = null)
            => ComposePlainAsync(subject, body, ExtractTos(to));

        private static string[] ExtractTos(string to)
            => to?.Replace(" ", "").Split(',');

        public Task ComposePlainAsync(string subject = null, string body = null, params string[] to)
            => ComposeAsync(new EmailMessage
            {
                Subject = subject,
                Body = body,
                BodyFormat = EmailBodyFormat.PlainText,
                To = to?.ToList()
            });

        public Task ComposeHtmlAsync(string subject = null, string body = null, string to = null)
            => ComposeHtmlAsync(subject, body, ExtractTos(to));

        public Task ComposeHtmlAsync(string subject = null, string body = null, params string[] to)
            => ComposeAsync(new EmailMessage
            {
                Subject = subject,
                Body = body,
                BodyFormat = EmailBodyFormat.Html,
                To = to?.ToList()
            });

        public Task ComposeViaMailtoUrlAsync(string mailtoUrl)
        {
            try
            {
                // A malformed URL that makes MailtoParser throw is reported the same way as a
                // composer failure.
                return ComposeAsync(MailtoParser.Parse(mailtoUrl));
            }
            catch (Exception ex)
            {
                return _userInteractionService.ShowErrorDialogAsync(Translations.error_default, ex);
            }
        }
    }
}

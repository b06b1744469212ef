/*
 * Email composition contract over the MAUI EmailMessage type. It has plain and HTML shortcuts with
 * optional subject, body and recipients, and a mailto URL variant.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.Communication;

namespace DorleVan.Shared.Services.Email
{
    public interface IEmailService
    {
        Task ComposeAsync(EmailMessage message);

        Task ComposePlainAsync(string? subject = null, string? body = null, string? to = null);

        /// <summary>
        /// A call with three string arguments binds to the string? overload; a call with four or
        /// more binds to this params form.
        /// </summary>
        Task ComposePlainAsync(string? subject = null, string? body = null, params string[] to);

        Task ComposeHtmlAsync(string? subject = null, string? body = null, string? to = null);

        Task ComposeHtmlAsync(string? subject = null, string? body = null, params string[] to);

        Task ComposeViaMailtoUrlAsync(string mailtoUrl);
    }
}

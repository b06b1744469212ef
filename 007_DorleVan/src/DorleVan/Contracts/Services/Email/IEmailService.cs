/*
 * Composes email from a Xamarin.Essentials EmailMessage. Plain-text and HTML shortcuts each come
 * in two forms, one taking a single recipient and one taking a params array.
 */
using System.Threading.Tasks;

using Xamarin.Essentials;

namespace DorleVan.Contracts.Services.Email
{
    public interface IEmailService
    {
        Task ComposeAsync(EmailMessage message);


        Task ComposePlainAsync(string subject = null, string body = null, string to = null);

        Task ComposePlainAsync(string subject = null, string body = null, params string[] to);


        Task ComposeHtmlAsync(string subject = null, string body = null, string to = null);

        Task ComposeHtmlAsync(string subject = null, string body = null, params string[] to);
    }
}

/*
 * Fetches a URL's content as a byte array, cancellable through the token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DorleVan.Contracts.Services.Web
{
    public interface IHttpClientService
    {
        Task<byte[]> GetBytesAsync(string url, CancellationToken cancellationToken);
    }
}

/*
 * Fetches a URL's bytes asynchronously with cancellation; the result array is nullable, so callers
 * must check it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DorleVan.Shared.Services.Web
{
    public interface IHttpClientService
    {
        Task<byte[]?> GetBytesAsync(string url, CancellationToken cancellationToken);
    }
}

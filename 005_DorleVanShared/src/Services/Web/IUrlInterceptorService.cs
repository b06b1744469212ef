/*
 * Checks whether a URL would be intercepted, and attempts interception asynchronously.
 */
using System.Threading.Tasks;

namespace DorleVan.Shared.Services.Web
{
    public interface IUrlInterceptorService
    {
        bool WillIntercept(string url);

        Task TryInterceptAsync(string url);
    }
}

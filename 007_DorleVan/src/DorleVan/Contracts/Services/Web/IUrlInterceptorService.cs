/*
 * Contract to check whether a URL will be intercepted and to attempt it.
 */
using System.Threading.Tasks;

namespace DorleVan.Contracts.Services.Web
{
    public interface IUrlInterceptorService
    {
        bool WillIntercept(string url);
        Task TryInterceptAsync(string url);
    }
}

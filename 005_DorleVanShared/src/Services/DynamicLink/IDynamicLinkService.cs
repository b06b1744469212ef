/*
 * Disposable contract that recognises dynamic page links, resolves a url asynchronously to a
 * nullable string, and accepts received links.
 */
using System;
using System.Threading.Tasks;

namespace DorleVan.Shared.Services.DynamicLink
{
    public interface IDynamicLinkService : IDisposable
    {
        bool IsDynamicPageLink(string url);

        Task<string?> GetDynamicLinkAsync(string url);

        void OnDynamicLinkReceived(string link);
    }
}

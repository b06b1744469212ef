/*
 * Receives incoming dynamic link strings through one void callback and is disposable.
 */
using System;

namespace DorleVan.Contracts.Services.DynamicLink
{
    public interface IDynamicLinkService : IDisposable
    {
        void OnDynamicLinkReceived(string link);
    }
}

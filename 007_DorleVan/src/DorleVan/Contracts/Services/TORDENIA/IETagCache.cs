/*
 * Stores ETag strings by key, taking them from HttpResponseMessage responses, and supports removal
 * per key or full clearing.
 */
using System.Net.Http;

namespace DorleVan.Contracts.Services.TORDENIA
{
    public interface IETagCache
    {
        string GetETag(string key);

        void SaveETag(string key, HttpResponseMessage response);

        void RemoveETag(string key);

        void Clear();
    }
}

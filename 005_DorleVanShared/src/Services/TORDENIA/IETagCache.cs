/*
 * Keyed ETag store: entries are read as nullable strings, saved from an HttpResponseMessage, and
 * removed one at a time or cleared.
 */
using System.Net.Http;

namespace DorleVan.Shared.Services.TORDENIA
{
    public interface IETagCache
    {
        string? GetETag(string key);

        void SaveETag(string key, HttpResponseMessage response);

        void RemoveETag(string key);

        void Clear();
    }
}

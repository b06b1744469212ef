/*
 * Stores the ETag header value for each key in a concurrent dictionary, so later requests can look
 * up the last tag seen. A lookup with a null, empty or unknown key returns an empty string instead
 * of throwing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace DorleVan.Shared.Services.TORDENIA
{
    public sealed class ETagCache : IETagCache
    {
        private readonly IDictionary<string, string> _cache;

        public ETagCache()
        {
            _cache = new ConcurrentDictionary<string, string>();
        }

        public string GetETag(string key)
        {
            if (string.IsNullOrEmpty(key) || !_cache.ContainsKey(key))
            {
                return "";
            }

            return _cache[key];
        }

        public void SaveETag(string key, HttpResponseMessage response)
        {
            SaveETag(key, GetETagFromResponse(response));
        }

        private static string GetETagFromResponse(HttpResponseMessage response) {
            // Reads the first value of the header named exactly "ETag" and strips the weak prefix
            // "W/". When the header is absent the default pair has a null Value, and the chain
            // yields an empty string.
            return response.Headers?
                       .FirstOrDefault(x => x.Key.Equals("ETag")).Value?
                       .ToList()?
                       .First()
                       .Replace("W/", "")
                   ?? "";
        }

        private void SaveETag(string key, string eTag)
        {
            // Overwrites the stored tag for a known key; an unknown key is added.
            if (_cache.ContainsKey(key))
            {
                _cache[key] = eTag;
                return;
            }
            
            _cache.Add(key, eTag); 
        }

        public void RemoveETag(string key)
        {
            // Removing a key that is not stored does nothing.
            if (_cache.ContainsKey(key))
            {
                _cache.Remove(key);
            }
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }
}

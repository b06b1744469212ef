/*
 * Keeps an in-memory map from request keys to ETag header values taken from HTTP responses. An
 * empty key, or a key with no saved entry, reads as an empty string rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using DorleVan.Contracts.Services.TORDENIA;

namespace DorleVan.Services.TORDENIA
{
    public sealed class ETagCache : IETagCache
    {
        private readonly IDictionary<string, string> _cache;

        public ETagCache()
        {
            _cache = new Dictionary<string, string>();
        }
        
        public string GetETag(string key)
        {
            return string.IsNullOrEmpty(key) || !_cache.ContainsKey(key) ? "" : _cache[key];
        }
        
        public void SaveETag(string key, HttpResponseMessage response)
        {
            SaveETag(key, GetETagFromResponse(response));
        }
        
        private static string GetETagFromResponse(HttpResponseMessage response)
        {
            // Only a header named exactly "ETag" is matched, and only its first value is used.
            // Every "W/" is removed from that value, so W/"abc" is stored as "abc". If the
            // response, the header or its values are missing, the result is an empty string.
            return response?.Headers?
                .FirstOrDefault(x => x.Key.Equals("ETag"))
                .Value?
                .ToList()
                .First()?
                .Replace("W/", "") ?? "";
        }

        private void SaveETag(string key, string eTag)
        {
            if (_cache.ContainsKey(key))
            {
                _cache[key] = eTag;
            }
            else
            {
                _cache.Add(key, eTag);
            }
        }
        
        public void RemoveETag(string key)
        {
            // Removing a key that is not present does nothing.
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

/*
 * Shared Json.NET settings that do not read $-prefixed metadata properties specially and keep
 * date-like strings as plain strings.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models
{
    public class Converter
    {
        public static readonly JsonSerializerSettings Settings =
            new JsonSerializerSettings
            {
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
            };
    }
}

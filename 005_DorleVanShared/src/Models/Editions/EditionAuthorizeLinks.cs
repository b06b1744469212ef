/*
 * Holds the HAL link to an edition's JSON and exposes its Href as EditionJsonUrl.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Editions
{
    public record EditionAuthorizeLinks([JsonProperty("db")] JsonHalLink? EditionJsonLink = null)
    {
        public string? EditionJsonUrl => EditionJsonLink?.Href;
    }
}

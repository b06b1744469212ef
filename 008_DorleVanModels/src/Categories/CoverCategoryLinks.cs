/*
 * Reads the editions and user_editions HAL links from a cover category's _links block; each URL
 * property returns that link's href, or an empty string when the link is absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Categories
{
    public sealed class CoverCategoryLinks
    {
        [JsonProperty("editions")]
        public JsonHalLink EditionsLink { get; private set; }

        [JsonProperty("user_editions")]
        public JsonHalLink UserEditionsLink { get; private set; }

        #region Properties

        public string CoversUrl => EditionsLink?.Href ?? "";
        public string UserCoversUrl => UserEditionsLink?.Href ?? "";

        #endregion
    }
}

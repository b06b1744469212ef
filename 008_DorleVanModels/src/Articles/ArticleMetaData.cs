/*
 * Holds article metadata that Newtonsoft.Json maps to and from JSON.
 */
using Newtonsoft.Json;


namespace DorleVan.Models.Articles
{
    public sealed class ArticleMetaData
    {
        /// <summary>
        /// If "preview" is absent from the JSON, this stays false.
        /// </summary>
        [JsonProperty("preview")]
        public bool IsPreview { get; set; }
    }
}

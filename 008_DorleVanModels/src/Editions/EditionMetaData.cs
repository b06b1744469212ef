/*
 * Holds the text-mode and preview flags read from the "text_mode_enabled" and "preview" JSON keys.
 * Both are false unless set.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Editions
{
    public class EditionMetaData
    {
        [JsonProperty("text_mode_enabled")]
        public bool IsTextModeEnabled { get; set; }

        [JsonProperty("preview")]
        public bool IsPreview { get; set; }


        public EditionMetaData()
        {

        }
    }
}

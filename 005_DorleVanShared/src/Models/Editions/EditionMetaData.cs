/*
 * Edition flags read from the JSON keys text_mode_enabled and preview.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Editions;

public record EditionMetaData(
    [JsonProperty("text_mode_enabled")] bool IsTextModeEnabled = false,
    [JsonProperty("preview")] bool IsPreview = false);

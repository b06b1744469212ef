/*
 * Receives the "_links" object of a content item and exposes two link targets as strings, giving
 * an empty string when a link is missing.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Contents;

public class ContentItemLinks
{
    [JsonProperty(PropertyName = "self")]
    JsonHalLink? _selfLink = null;

    [JsonProperty(PropertyName = "content_view_url")]
    JsonHalLink? _contentViewLink = null;

    public string SelfUrl => _selfLink?.Href ?? "";
    public string ContentViewUrl => _contentViewLink?.Href ?? "";
}

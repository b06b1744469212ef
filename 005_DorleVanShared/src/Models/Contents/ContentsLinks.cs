/*
 * Reads the self, feed and template HAL links and exposes each href, giving an empty string when a
 * link is missing.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Contents;

public class ContentsLinks
{
    [JsonProperty("self")] private JsonHalLink? _selfLink;
    
    [JsonProperty("feed")] private JsonHalLink? _feedLink;
    
    [JsonProperty("template")] private JsonHalLink? _templateLink;

    public string SelfUrl => _selfLink?.Href ?? "";
    
    public string FeedUrl => _feedLink?.Href ?? "";
    
    public string TemplateUrl => _templateLink?.Href ?? "";
}

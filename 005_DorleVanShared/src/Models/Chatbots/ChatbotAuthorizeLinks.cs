/*
 * Wraps the HAL chat link and exposes its href, which is null when the link is absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Chatbots;

public record ChatbotAuthorizeLinks([JsonProperty("chat")] JsonHalLink? ChatbotJsonLink)
{
    public string? ChatbotJsonUrl => ChatbotJsonLink?.Href;
}

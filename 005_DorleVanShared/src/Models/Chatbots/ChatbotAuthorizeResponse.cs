/*
 * Holds an authorization response whose chat link and metadata arrive in private JSON-bound
 * fields. The serializer fills them through the private constructor, or Create builds them
 * directly. The public properties read through those fields and give null when either part is
 * missing.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Chatbots;

public record ChatbotAuthorizeResponse
{
    [JsonProperty("_links")] private ChatbotAuthorizeLinks? _links;
    
    [JsonProperty("metadata")] private ChatbotMetaData? _metaData; 
    
    public static ChatbotAuthorizeResponse Create(string editionJsonUrl, string authorizationHeader = null)
    {
        return new ChatbotAuthorizeResponse(new ChatbotAuthorizeLinks(new JsonHalLink(editionJsonUrl)))
        {
            _metaData = new ChatbotMetaData(authorizationHeader)
        };
    }
    
    public ChatbotAuthorizeResponse(ChatbotAuthorizeLinks links)
    {
        _links = links;
    }

    // for serializer 
    private ChatbotAuthorizeResponse()
    {
        
    }
    
    public override string ToString()
    {
        return $"[{nameof(ChatbotAuthorizeResponse)}: ChatbotJsonUrl={ChatbotJsonUrl}]";
    }
    
    public string? ChatbotJsonUrl => _links?.ChatbotJsonUrl;
    
    public string? AuthorizationHeader => _metaData?.AuthorizationHeader;
}

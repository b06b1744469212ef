/*
 * Carries the authorization header value read from the response metadata.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Chatbots;

public record ChatbotMetaData([JsonProperty("authorization_header")] string AuthorizationHeader);

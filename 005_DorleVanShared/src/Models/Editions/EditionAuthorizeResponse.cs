/*
 * Wraps a HAL-style link to an edition's JSON plus preview metadata, serialized by Newtonsoft.Json
 * through the private fields under the keys "_links" and "metadata". Create builds one in code,
 * and ToJson and FromJson round-trip it as text.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Editions;

public record EditionAuthorizeResponse
{
    [JsonProperty("_links")]
    EditionAuthorizeLinks _links;
    [JsonProperty("metadata")]
    EditionMetaData _metaData;

    public static EditionAuthorizeResponse Create(string editionJsonUrl, bool isPreview = false) =>
        new EditionAuthorizeResponse(new EditionAuthorizeLinks(new JsonHalLink(editionJsonUrl)))
        {
            // Set in the initializer because the constructor only takes links; text mode is always
            // off for responses built here.
            _metaData = new(IsTextModeEnabled: false, IsPreview: isPreview)
        };

    private EditionAuthorizeResponse() { }

    public EditionAuthorizeResponse(EditionAuthorizeLinks links) =>
        _links = links;

    public override string ToString()
        => $"[EditionAuthorizeResponse: IsPreview={IsPreview}], EditionJsonUrl={EditionJsonUrl}]";
    
    public string ToJson()
        => JsonConvert.SerializeObject(this);

    public static EditionAuthorizeResponse FromJson(string json)
        => JsonConvert.DeserializeObject<EditionAuthorizeResponse>(json);

    public string EditionJsonUrl => _links.EditionJsonUrl;
    /// <summary>
    /// If parsed JSON lacks "metadata", _metaData stays null and the response counts as a preview.
    /// </summary>
    public bool IsPreview => _metaData?.IsPreview ?? true;

    public EditionMetaData MetaData => _metaData;
}

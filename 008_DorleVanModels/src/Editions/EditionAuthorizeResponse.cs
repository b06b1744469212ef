/*
 * Models an authorize response. The private "_links" object supplies the edition JSON URL, and
 * "metadata" supplies the preview flag. ToJson and FromJson convert it with Newtonsoft.Json, and
 * Create builds one directly from a URL.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Editions
{
    public class EditionAuthorizeResponse
    {
        [JsonProperty("_links")]                         
        EditionAuthorizeLinks _links;
        [JsonProperty("metadata")]
        public EditionMetaData MetaData { get; set; }

        /// <summary>
        /// Wraps the URL in a new HAL link and links object, and sets MetaData so that IsPreview
        /// reflects the argument, which is false by default.
        /// </summary>
        public static EditionAuthorizeResponse Create(string editionJsonUrl, bool isPreview = false) 
            => new EditionAuthorizeResponse(new EditionAuthorizeLinks(new JsonHalLink {Href = editionJsonUrl})) { MetaData = new EditionMetaData { IsPreview = isPreview } };

        EditionAuthorizeResponse() { }

        public EditionAuthorizeResponse(EditionAuthorizeLinks links)
        {
            _links = links;
        }

        public string EditionJsonUrl => _links.EditionJsonUrl;
        /// <summary>
        /// Returns true when MetaData is null, for example when the JSON has no "metadata" key.
        /// </summary>
        public bool IsPreview => MetaData?.IsPreview ?? true;

        public string ToJson()
           => JsonConvert.SerializeObject(this);

        public static EditionAuthorizeResponse FromJson(string json)
            => JsonConvert.DeserializeObject<EditionAuthorizeResponse>(json);

        public override string ToString()
            => string.Format("[EditionAuthorizeResponse: IsPreview={0}], EditionJsonUrl={1}]", IsPreview, EditionJsonUrl);
    }
}

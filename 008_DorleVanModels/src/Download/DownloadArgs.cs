/*
 * Pairs an edition id with its authorization response and round-trips the pair through JSON with
 * Newtonsoft.Json. The properties are init-only, so they are set once, either by Create's
 * initializer or by deserialization.
 */
using Newtonsoft.Json;
using DorleVan.Models.Editions;

namespace DorleVan.Models.Download
{
    public class DownloadArgs
    {
        public static DownloadArgs Create (long editionId, EditionAuthorizeResponse authorization) =>
            new DownloadArgs
            {
                EditionId = editionId,
                Authorization = authorization
            };

        public static DownloadArgs FromJson (string json) => JsonConvert.DeserializeObject<DownloadArgs> (json);

        public long EditionId { get; init; }
        public EditionAuthorizeResponse Authorization { get; init; }

        public string ToJson () => JsonConvert.SerializeObject (this);

        public override string ToString () => $"[DownloadArgs: EditionId={EditionId}], Authorization={Authorization}]";
    }
}

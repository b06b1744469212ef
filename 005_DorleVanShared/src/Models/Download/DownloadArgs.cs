/*
 * Pairs an edition id with its authorization response and round-trips the pair through JSON text
 * with Newtonsoft: Create builds it in code, ToJson writes it and FromJson rebuilds it.
 */
using Newtonsoft.Json;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.Models.Download
{
    public class DownloadArgs
    {
        public static DownloadArgs Create(long editionId, EditionAuthorizeResponse authorization)
        {
            return new DownloadArgs
            {
                EditionId = editionId,
                Authorization = authorization,
            };
        }

        public static DownloadArgs? FromJson(string json)
        {
            // Nullable result because Newtonsoft's DeserializeObject can return null.
            return JsonConvert.DeserializeObject<DownloadArgs>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return $"[DownloadArgs: {nameof(EditionId)}={EditionId}], Authorization={Authorization}]";
        }

        /// <summary>
        /// Init-only setters are still plain setters under reflection, so Newtonsoft can fill them
        /// when deserializing.
        /// </summary>
        public long EditionId { get; init; }
        public EditionAuthorizeResponse? Authorization { get; init; }
    }
}

/*
 * TextWidgetImage is a Realm-stored, JSON-mapped image that belongs to an edition and is fetched
 * as a downloadable file. The download URL comes from the "location" key, and the local file name
 * is its Token. The folder and file paths come from FilePaths and are keyed by EditionId, so
 * EditionId must be assigned before they are read. Edition.SetEditionIdToPagesAndWidgets assigns
 * it. Equality and hashing cover the id, token, edition id and URL.
 */
using System;
using Newtonsoft.Json;
using DorleVan.Models.Download;
using Realms;

namespace DorleVan.Models.Editions.Widgets
{
	[Preserve(AllMembers = true)]
	public sealed class TextWidgetImage : RealmObject, IRepositoryItem<long>, IDownloadableFile, ICanBeCopied<TextWidgetImage>
    {
        [Preserve]
		public TextWidgetImage()
		{
        }

		public TextWidgetImage(long id, string token, long editionId, string downloadUrl) {
			Id = id;
			Token = token;
			EditionId = editionId;
			DownloadUrl = downloadUrl;
        }

        /// <summary>
        /// JSON: Id From JSON Object.
        /// Id: is Used in The Database.
        /// </summary>
        [PrimaryKey, JsonProperty("id")]
        public long Id { get; set; }

		[JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Has no JsonProperty key, unlike the other stored fields. The paths below depend on it.
        /// </summary>
        public long EditionId { get; set; }

        [JsonProperty("location")]
        public string DownloadUrl { get; set; }

        public string DownloadFileName => Token;
        public string FileFolderPath => FilePaths.GetTextWidgetImagesFolderPath(EditionId);
        public string FilePath => FilePaths.GetPathToTextWidgetImage(EditionId, Token);
        /// <summary>
        /// Reports this object's runtime type as the file type.
        /// </summary>
        public Type FileType => GetType();
        /// <summary>
        /// Images are stored as downloaded, neither encrypted nor unzipped.
        /// </summary>
        public bool ShouldEncryptFile => false;
        public bool ShouldUnzipAutomatically => false;

        public TextWidgetImage CreateCopy()
        {
            return new TextWidgetImage(Id, Token, EditionId, DownloadUrl);
        }

        public override string ToString()
            => string.Format("[{0}: {1}={2}, {3}={4}, {5}={6}, {7}={8}]",
                nameof(TextWidgetImage), nameof(Id), Id, nameof(Token), Token, nameof(EditionId), EditionId, nameof(DownloadUrl), DownloadUrl);

        /// <summary>
        /// Two images are equal only if all four fields match. The hash code uses the same tuple,
        /// so it stays consistent with Equals.
        /// </summary>
        public override bool Equals(object obj) 
            => obj is TextWidgetImage twi && (Id, Token, EditionId, DownloadUrl).Equals((twi.Id, twi.Token, twi.EditionId, twi.DownloadUrl));
        
        public override int GetHashCode() 
            => (Id, Token, EditionId, DownloadUrl).GetHashCode();
	}
}

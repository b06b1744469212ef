/*
 * Reads the HAL "location" link of a file authorization response and exposes its href as
 * DownloadUrl.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.KioskFiles
{
	public class KioskFileAuthorizeLinks
	{
		[JsonProperty("location")]
		private JsonHalLink _downloadLink;

		public KioskFileAuthorizeLinks()
		{
		}

		public KioskFileAuthorizeLinks(JsonHalLink downloadLink)
		{
			_downloadLink = downloadLink;
		}

		/// <summary>
		/// Dereferences without a null check, so the location link must have been deserialized.
		/// </summary>
		public string DownloadUrl => _downloadLink.Href;
	}
}

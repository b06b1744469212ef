/*
 * Wraps the "_links" object of a file authorization response and forwards its DownloadUrl.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.KioskFiles
{
	public class KioskFileAuthorizeResponse
	{
		[JsonProperty("_links")]
		private KioskFileAuthorizeLinks _links;

		public KioskFileAuthorizeResponse()
		{
		}

		public KioskFileAuthorizeResponse(KioskFileAuthorizeLinks links)
		{
			_links = links;
		}

		/// <summary>
		/// Needs _links to be set, either from JSON or through the constructor.
		/// </summary>
		public string DownloadUrl => _links.DownloadUrl;
	}
}

/*
 * Reads the HAL "next" link; NextUrl is null when the link is absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.KioskFiles
{
	public sealed class KioskFilesPageLinks
	{
		[JsonProperty("next")]
		private JsonHalLink _nextLink;

		public string NextUrl => _nextLink?.Href;
	}
}

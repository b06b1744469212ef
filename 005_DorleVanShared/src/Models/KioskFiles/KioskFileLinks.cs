/*
 * Reads the HAL "authorization_url" link. AuthorizationUrl is empty, not null, when the link or
 * its href is missing.
 */
#nullable enable
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.KioskFiles
{
	public class KioskFileLinks
	{
		[JsonProperty("authorization_url")]
		private JsonHalLink? _authorizationLink;

		public string AuthorizationUrl => _authorizationLink?.Href ?? "";
	}
}

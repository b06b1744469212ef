/*
 * Exposes the Href of the "next" link, or null when absent.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Covers;

public class CoversPageLinks
{
	[JsonProperty("next")]
	private JsonHalLink? _nextLink = null!;

	public string? NextUrl => this._nextLink?.Href;
}

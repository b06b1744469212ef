/*
 * Carries the lists found under "_embedded" in a covers page response, mapping "editions" to
 * Covers. The CoversPage setter only reads from it and keeps no reference.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories;

namespace DorleVan.Shared.Models.Covers;

public class CoversPageEmbedded
{
	public CoversPageEmbedded() { }

	public CoversPageEmbedded(
		IList<Cover>? covers = null,
		IList<CoverCategory>? categories = null)
	{
		this.Covers = covers;
		this.Categories = categories;
	}

	[JsonProperty("editions")]
	public IList<Cover>? Covers { get; private set; }

	[JsonProperty("categories")]
	public IList<CoverCategory>? Categories { get; private set; }
}

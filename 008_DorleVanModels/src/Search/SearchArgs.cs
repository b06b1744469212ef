/*
 * Holds a search query and the edition it is limited to, with value equality so that equal
 * searches compare and hash alike; only the query is written to JSON.
 */
using Newtonsoft.Json;
using DorleVan.Models.Editions;

namespace DorleVan.Models.Search
{
	public sealed class SearchArgs
	{
		[JsonProperty("query")]
		public string Query { get; }

		[JsonIgnore]
		public long EditionId { get; }

		[JsonIgnore]
		public bool IsEditionSearch => EditionId != Edition.IdForAll;

		public SearchArgs(string query, long editionId = Edition.IdForAll)
		{
			Query = query;
			EditionId = editionId;
		}

		public override int GetHashCode()
		{
			// Query must not be null here, because its GetHashCode is called directly.
			return (((17 * 23 + Query.GetHashCode()) * 23 + EditionId.GetHashCode()) * 23 + IsEditionSearch.GetHashCode());
		}

		public override bool Equals(object obj)
		{
			return obj is SearchArgs values &&
				Query == values.Query &&
				EditionId == values.EditionId &&
				IsEditionSearch == values.IsEditionSearch;
		}
	}
}

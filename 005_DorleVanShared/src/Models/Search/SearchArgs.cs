/*
 * Carries a search query and an edition id; only the query is written to JSON. Value equality
 * makes two instances with the same query and edition equal.
 */
using Newtonsoft.Json;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.Models.Search
{
    public sealed class SearchArgs
    {
        /// <summary>
        /// Leaving editionId at Edition.IdForAll leaves IsEditionSearch false; any other id makes
        /// it true.
        /// </summary>
        public SearchArgs(string query, long editionId = Edition.IdForAll)
        {
            Query = query;
            EditionId = editionId;
        }

        [JsonProperty("query")]
        public string Query { get; }

        [JsonIgnore]
        public long EditionId { get; }

        [JsonIgnore]
        public bool IsEditionSearch => EditionId != Edition.IdForAll;

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked multiply-and-add over the members Equals compares, so equal arguments
                // hash alike: it starts from 17*23 = 391 plus the query hash, and each further
                // member multiplies by 23 and adds its hash, wrapping on overflow.
                int result = 17 * 23 + Query.GetHashCode();

                result = result * 23 + EditionId.GetHashCode();
                result = result * 23 + IsEditionSearch.GetHashCode();
                return result;
            }
        }

        public override bool Equals(object obj)
        {
            var searchInputArgsToTest = obj as SearchArgs;
            return
                searchInputArgsToTest is not null &&
                this.Query == searchInputArgsToTest.Query &&
                this.EditionId == searchInputArgsToTest.EditionId &&
                this.IsEditionSearch == searchInputArgsToTest.IsEditionSearch;
        }
    }
}

/*
 * Holds one page of articles for a profile, stored with Realm under the Id primary key and filled
 * from HAL-style JSON. Write-only private properties flatten the nested "_links" and "_embedded"
 * objects into NextUrl and the Articles list. CreateCopy rebuilds the page through the
 * constructor, so both paths fill articles the same way.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Utility;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Articles
{
    public sealed class ArticlesPage : RealmObject, ICanBeCopied<ArticlesPage>
    {
        /// <summary>
        /// Realm requires a parameterless constructor to create managed objects.
        /// </summary>
        [Preserve]
        public ArticlesPage() { }

        /// <summary>
        /// With only an id, the page is page 1 of 1 with profile 0 and no next URL.
        /// </summary>
        public ArticlesPage(string id, long profileId = 0, ArticlesPageEmbedded? embedded = null,
            int currentPageNumber = 1, int totalPagesCount = 1, string? nextUrl = null)
        {
            Id = id;
            ProfileId = profileId;
            Embedded = embedded;
            CurrentPageNumber = currentPageNumber;
            TotalPagesCount = totalPagesCount;
            NextUrl = nextUrl;
        }

        public ArticlesPage CreateCopy()
        {
            // The copied articles are wrapped in a new embedded object so that the Embedded setter
            // adds them to the new page's list.
            return new ArticlesPage(Id, ProfileId,
                new ArticlesPageEmbedded(Articles?.ToCopiedList()),
                CurrentPageNumber,
                TotalPagesCount,
                NextUrl);
        }

        public override string ToString()
        {
            return $"[{nameof(ArticlesPage)}: {nameof(Id)}={Id}, {nameof(CurrentPageNumber)}={CurrentPageNumber}, {nameof(TotalPagesCount)}={TotalPagesCount}, {nameof(NextUrl)}={NextUrl}, ArticlesCount={Articles.Count}]";
        }

        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        public string Id { get; set; }

        [JsonProperty("profile_id")]
        [DoNotNotify]
        [Preserve]
        public long ProfileId { get; private set; }

        [Ignored]
        [JsonProperty("_links")]
        private ArticlesPageLinks? Links
        {
            // Only the href of the "next" link is kept; without a next link, NextUrl becomes null.
            set { NextUrl = value?.NextUrl; }
        }

        [Ignored]
        [JsonProperty("_embedded")]
        private ArticlesPageEmbedded? Embedded
        {
            // Adds the articles to the ones already present and does not replace them.
            set { Articles.AddRange(value?.Articles); }
        }

        [JsonProperty("current_page")]
        [DoNotNotify]
        [Preserve]
        public int CurrentPageNumber { get; private set; }

        [JsonProperty("total_pages")]
        [DoNotNotify]
        [Preserve]
        public int TotalPagesCount { get; private set; }

        [DoNotNotify]
        [Preserve]
        public string? NextUrl { get; private set; }

        [Preserve]
        public IList<Article> Articles { get; } = null!;
    }

    public sealed class ArticlesPageLinks
    {
        [JsonProperty("next")]
        private JsonHalLink? _nextLink;

        /// <summary>
        /// Null when the JSON has no "next" link.
        /// </summary>
        public string? NextUrl => _nextLink?.Href;
    }
}

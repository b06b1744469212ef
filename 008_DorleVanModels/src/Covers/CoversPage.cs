/*
 * Holds one page of covers and cover categories that is stored in Realm and read from a paged JSON
 * response. Write-only setters unpack the response's `_embedded` and `_links` objects into the
 * page's own lists and NextUrl. CreateCopy builds a new page from the current values.
 * WithMigrationV3IdPrefix rewrites the underscore-separated Id into a longer form that carries a
 * language and the covers tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Covers
{
    [Preserve(AllMembers = true)]
	public sealed class CoversPage : RealmObject, ICanBeCopied<CoversPage>
	{
		[Preserve]
		public CoversPage() { }

		public CoversPage(
			string id,
			long profileId = 0,
			CoversPageEmbedded embedded = null,
			int currentPageNumber = 1,
			int totalPagesCount = 1,
			string nextUrl = null)
		{
			// Embedded is assigned through its setter, so the embedded lists are added into Covers
			// and Categories the same way deserialization fills them.
			Id = id;
			ProfileId = profileId;
			Embedded = embedded;
			CurrentPageNumber = currentPageNumber;
			TotalPagesCount = totalPagesCount;
			NextUrl = nextUrl;
		}

		public CoversPage CreateCopy()
		{
			var copiedId = Id;
			var copiedProfileId = ProfileId;

			var covers = Covers;
			// The lists go through ToCopiedList rather than being handed to the new page as they
			// are.
			var copiedCovers = covers == null ? null : covers.ToCopiedList();

			var categories = Categories;
			var copiedCategories = categories == null ? null : categories.ToCopiedList();

			return new CoversPage(
				copiedId,
				copiedProfileId,
				new CoversPageEmbedded(copiedCovers, copiedCategories),
				CurrentPageNumber,
				TotalPagesCount,
				NextUrl);
		}

		public override string ToString()
		{
			return string.Format(string.Format(
				"[CoversPage: {0}={1}, {2}={3}, {4}={5}, CoversCount={6}, CategoriesCount={7}]",
				nameof(Id), Id,
				nameof(CurrentPageNumber), CurrentPageNumber,
				nameof(TotalPagesCount), TotalPagesCount,
				Covers.Count,
				Categories.Count
			));
		}

		/// <summary>
		/// A two-part Id gains both the language and the tab, so "p_7" with "en" becomes
		/// "p_en_&lt;tab&gt;_7". A three-part Id keeps its second part and gains only the tab. Any
		/// other part count returns this same instance unchanged.
		/// </summary>
		public CoversPage WithMigrationV3IdPrefix(string language)
		{
			var idSplit = Id.Split('_');
			switch (idSplit.Length)
			{
				case 2:
					return new CoversPage(
						$"{idSplit[0]}_{language}_{MainViewTab.Covers}_{idSplit[1]}",
						ProfileId,
						new CoversPageEmbedded(Covers, Categories),
						CurrentPageNumber,
						TotalPagesCount,
						NextUrl
					);
				case 3:
					return new CoversPage(
						$"{idSplit[0]}_{idSplit[1]}_{MainViewTab.Covers}_{idSplit[2]}",
						ProfileId,
						new CoversPageEmbedded(Covers, Categories),
						CurrentPageNumber,
						TotalPagesCount,
						NextUrl
					);
			}
			return this;
		}

		[Preserve]
		[PrimaryKey, DoNotNotify]
		public string Id { get; set; }

		[Preserve]
		[JsonProperty("profile_id"), DoNotNotify]
		public long ProfileId { get; private set; }

		/// <summary>
		/// The JSON links object is not stored; only the next link's href is kept, and a null links
		/// object sets NextUrl to null.
		/// </summary>
		[Ignored, JsonProperty("_links")]
		private CoversPageLinks Links { set => NextUrl = value?.NextUrl; }

		[Ignored, JsonProperty("_embedded")]
		private CoversPageEmbedded Embedded
		{
			// Items are appended to the existing lists rather than replacing them, and a null
			// value or null part is skipped.
			set
			{
				if (value?.Covers != null) Covers.AddRange(value.Covers);
				if (value?.Categories != null) Categories.AddRange(value.Categories);
			}
		}

		[Preserve]
		[JsonProperty("current_page"), DoNotNotify]
		public int CurrentPageNumber { get; private set; }

		[Preserve]
		[JsonProperty("total_pages"), DoNotNotify]
		public int TotalPagesCount { get; private set; }

		[Preserve, DoNotNotify]
		public string NextUrl { get; private set; }

		[Preserve]
		public IList<Cover> Covers { get; }

		[Preserve]
		public IList<Categories.CoverCategory> Categories { get; }
    }

	public class CoversPageEmbedded
	{
		public CoversPageEmbedded() { }
		public CoversPageEmbedded(IList<Cover> covers = null, IList<Categories.CoverCategory> categories = null)
		{
			Covers = covers;
			Categories = categories;
		}

		[JsonProperty("editions")]
		public IList<Cover> Covers { get; private set; }

		[JsonProperty("categories")]
		public IList<Categories.CoverCategory> Categories { get; private set; }
	}

	public class CoversPageLinks 
	{
		[JsonProperty("next")] 
		private JsonHalLink _nextLink;

		public string NextUrl => _nextLink?.Href;
	}
}

/*
 * Holds one page of covers and cover categories as a Realm record keyed by Id. JSON fills it
 * through write-only private properties: "_links" sets NextUrl, and "_embedded" appends into the
 * Covers and Categories lists. The constructor reuses that same Embedded setter. CreateCopy and
 * the migration method build new instances through that constructor.
 */
using DynamicData;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Covers;

[Preserve(AllMembers = true)]
public sealed class CoversPage : RealmObject, ICanBeCopied<CoversPage>
{
	[Preserve]
	public CoversPage() {}

	public CoversPage(
		string id,
		long profileId = 0L,
		CoversPageEmbedded? embedded = null,
		int currentPageNumber = 1,
		int totalPagesCount = 1,
		string? nextUrl = null)
	{
		this.Id = id;
		this.ProfileId = profileId;
		this.Embedded = embedded;
		this.CurrentPageNumber = currentPageNumber;
		this.TotalPagesCount = totalPagesCount;
		this.NextUrl = nextUrl;
	}

	/// <summary>
	/// Wraps the lists in a fresh Embedded so that the constructor appends them into the new
	/// instance's own lists.
	/// </summary>
	public CoversPage CreateCopy() => new(
		this.Id,
		this.ProfileId,
		new(this.Covers?.ToCopiedList(), this.Categories?.ToCopiedList()),
		this.CurrentPageNumber,
		this.TotalPagesCount,
		this.NextUrl);

	public override string ToString()
		=> $"[{nameof(CoversPage)}: " +
		   $"{nameof(Id)}={this.Id}, " +
		   $"{nameof(CurrentPageNumber)}={this.CurrentPageNumber}, " +
		   $"{nameof(TotalPagesCount)}={this.TotalPagesCount}, " +
		   $"{nameof(Covers)}Count={this.Covers!.Count}, " +
		   $"{nameof(Categories)}Count={this.Categories!.Count}]";

	/// <summary>
	/// Rewrites the Id by splitting on '_'. With two parts, "p_7" and language "en" become
	/// "p_en_{TabType.Covers}_7". With three parts, "p_en_7" gains the same tab segment before its
	/// last part. Any other part count, including an already rewritten four-part Id, returns this
	/// instance unchanged.
	/// </summary>
	public CoversPage WithMigrationV3IdPrefix(string language)
	{
		string[] idParts = this.Id.Split('_');

		return idParts.Length switch
		{
			2 => new($"{idParts[0]}_{language}_{TabType.Covers}_{idParts[1]}",
				this.ProfileId,
				new(this.Covers, this.Categories),
				this.CurrentPageNumber,
				this.TotalPagesCount,
				this.NextUrl),
			3 =>
				new($"{idParts[0]}_{idParts[1]}_{TabType.Covers}_{idParts[2]}",
					this.ProfileId,
					new(this.Covers, this.Categories),
					this.CurrentPageNumber,
					this.TotalPagesCount,
					this.NextUrl),
			_ => this
		};
	}

	[PrimaryKey]
	[Preserve]
	[DoNotNotify]
	public string Id { get; set; } = null!;

	[JsonProperty("profile_id")]
	[Preserve]
	[DoNotNotify]
	public long ProfileId { get; private set; }

	[Ignored]
	[JsonProperty("_links")]
	private CoversPageLinks? Links {
		set => this.NextUrl = value?.NextUrl;
	}

	[Ignored]
	[JsonProperty("_embedded")]
	private CoversPageEmbedded? Embedded {
		// Appends rather than replaces, so setting it twice adds both batches; a null value or a
		// null list is skipped.
		set {
			if (value?.Covers != null)
			{
				this.Covers.AddRange(value.Covers);
			}

			if (value?.Categories != null)
			{
				this.Categories.AddRange(value.Categories);
			}
		}
	}

	[JsonProperty("current_page")]
	[Preserve]
	[DoNotNotify]
	public int CurrentPageNumber { get; private set; }

	[JsonProperty("total_pages")]
	[Preserve]
	[DoNotNotify]
	public int TotalPagesCount { get; private set; }

	[Preserve]
	[DoNotNotify]
	public string? NextUrl { get; private set; }

	[Preserve]
	public IList<Cover> Covers { get; } = null!;

	[Preserve]
	public IList<CoverCategory> Categories { get; } = null!;
}

/*
 * One page of a paginated downloads listing, stored in Realm under a string key and filled from a
 * HAL JSON response. Json.NET assigns the private Embedded and Links setters: Embedded appends the
 * embedded files to KioskFiles, and Links copies the next-page href into NextUrl. Scalar
 * properties follow the same managed and unmanaged split as KioskFile. The file list comes from
 * GetListValue and is cached in kioskFiles. CopyToRealm moves that cached list into the managed
 * list when the page is added to Realm.
 */
#nullable enable
using DynamicData;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories;
using PropertyChanged;
using Realms;
using Realms.Dynamic;

namespace DorleVan.Shared.Models.KioskFiles
{
	[Preserve(AllMembers = true)]
	public sealed class KioskFilesPage : RealmObject, ICanBeCopied<KioskFilesPage>
	{
		private string id;
		private long profileId;
		private int currentPageNumber;
		private int totalPagesCount;
		private string? nextUrl;
		/// <summary>
		/// Cached list; CopyToRealm clears it so that the next read of KioskFiles fetches the
		/// managed list.
		/// </summary>
		private IList<KioskFile>? kioskFiles;

		[Preserve]
		public KioskFilesPage()
		{
		}

		/// <summary>
		/// Files arrive through the Embedded setter. Page numbers default to 1 of 1 when they are
		/// not given.
		/// </summary>
		public KioskFilesPage(
			string id,
			long profileId = 0L,
			KioskFilesPageEmbedded? embedded = null,
			int currentPageNumber = 1,
			int totalPagesCount = 1,
			string? nextUrl = null)
		{
			Id = id;
			ProfileId = profileId;
			Embedded = embedded;
			CurrentPageNumber = currentPageNumber;
			TotalPagesCount = totalPagesCount;
			NextUrl = nextUrl;
		}

		/// <summary>
		/// Files are copied with ToCopiedList and passed through Embedded, so they are appended to
		/// the new page's own list.
		/// </summary>
		public KioskFilesPage CreateCopy() => new(
			Id,
			ProfileId,
			new KioskFilesPageEmbedded(KioskFiles?.ToCopiedList()),
			CurrentPageNumber,
			TotalPagesCount,
			NextUrl);

		[PrimaryKey]
		[DoNotNotify]
		public string Id
		{
			get => IsManaged ? (string) GetValue(nameof(Id)) : id;
			set
			{
				if (IsManaged)
					SetValueUnique(nameof(Id), value);
				else
				{
					id = value;
					RaisePropertyChanged(nameof(Id));
				}
			}
		}

		[JsonProperty("profile_id")]
		[DoNotNotify]
		public long ProfileId
		{
			get => IsManaged ? (long) GetValue(nameof(ProfileId)) : profileId;
			private set
			{
				if (IsManaged)
					SetValue(nameof(ProfileId), value);
				else
				{
					profileId = value;
					RaisePropertyChanged(nameof(ProfileId));
				}
			}
		}

		[JsonProperty("_links")]
		[Ignored]
		private KioskFilesPageLinks? Links
		{
			// A missing "_links" object or "next" link sets NextUrl to null.
			set { NextUrl = value?.NextUrl; }
		}

		[JsonProperty("_embedded")]
		[Ignored]
		private KioskFilesPageEmbedded? Embedded
		{
			// Appends instead of replacing, so assigning twice duplicates the files. A null
			// embedded object or a null downloads list leaves the list unchanged.
			set { if (value?.KioskFiles is not null) KioskFiles.AddRange(value.KioskFiles); }
		}

		[JsonProperty("current_page")]
		[DoNotNotify]
		public int CurrentPageNumber
		{
			get => IsManaged ? (int) GetValue(nameof(CurrentPageNumber)) : currentPageNumber;
			private set
			{
				if (IsManaged)
					SetValue(nameof(CurrentPageNumber), value);
				else
				{
					currentPageNumber = value;
					RaisePropertyChanged(nameof(CurrentPageNumber));
				}
			}
		}

		[JsonProperty("total_pages")]
		[DoNotNotify]
		public int TotalPagesCount
		{
			get => IsManaged ? (int) GetValue(nameof(TotalPagesCount)) : totalPagesCount;
			private set
			{
				if (IsManaged)
					SetValue(nameof(TotalPagesCount), value);
				else
				{
					totalPagesCount = value;
					RaisePropertyChanged(nameof(TotalPagesCount));
				}
			}
		}

		[DoNotNotify]
		public string? NextUrl
		{
			get => IsManaged ? (string?) GetValue(nameof(NextUrl)) : nextUrl;
			private set
			{
				if (IsManaged)
					SetValue(nameof(NextUrl), value);
				else
				{
					nextUrl = value;
					RaisePropertyChanged(nameof(NextUrl));
				}
			}
		}

		/// <summary>
		/// The first read calls GetListValue and caches the result. While the page is unmanaged,
		/// that result is a standalone list.
		/// </summary>
		public IList<KioskFile> KioskFiles => kioskFiles ??= GetListValue<KioskFile>(nameof(KioskFiles));

		#region IEquatable

		/// <summary>
		/// Reading KioskFiles.Count creates and caches the list if it does not exist yet.
		/// </summary>
		public override string ToString() => $"[{nameof(KioskFilesPage)}: {nameof(Id)}={Id}, {nameof(CurrentPageNumber)}={CurrentPageNumber}, {nameof(TotalPagesCount)}={TotalPagesCount}, {nameof(NextUrl)}={NextUrl}, KioskFilesCount={KioskFiles.Count}]";

		#endregion
		
		#region Migrations
		/// <summary>
		/// Prefixes the key with the root category's ProfileId and Id; for example 7, 3 and "p1"
		/// give "7_3_p1". The same KioskFile instances are reused without copying.
		/// </summary>
		public KioskFilesPage WithMigrationV5IdPrefix(KioskFileCategory rootCategory) => new (
			id: $"{rootCategory.ProfileId}_{rootCategory.Id}_{Id}",
			profileId: ProfileId,
			embedded: new KioskFilesPageEmbedded(KioskFiles),
			currentPageNumber: CurrentPageNumber,
			totalPagesCount: TotalPagesCount,
			nextUrl: NextUrl
		);
		#endregion

		#region Realms Object Helper

		private class RealmHelper : Realms.Weaving.IRealmObjectHelper
		{
			public IRealmObjectBase CreateInstance() => new KioskFilesPage();

			public ManagedAccessor CreateAccessor() => null;

			[Preserve]
			public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
			{
				var o = (KioskFilesPage) instance;
				if (!skipDefaults || o.profileId != 0L)
					o.ProfileId = o.profileId;
				if (!skipDefaults || o.currentPageNumber != 0)
					o.CurrentPageNumber = o.currentPageNumber;
				if (!skipDefaults || o.totalPagesCount != 0)
					o.TotalPagesCount = o.totalPagesCount;
				if (!skipDefaults || o.nextUrl != null)
					o.NextUrl = o.nextUrl;
				// The unmanaged list is taken out and the field is nulled, so o.KioskFiles now
				// fetches the managed list. PopulateCollection then adds the items to it. Without
				// the nulling, o.KioskFiles would return the standalone list itself.
				var localvalue = o.kioskFiles;
				o.kioskFiles = null;
				localvalue.PopulateCollection(o.KioskFiles, update, skipDefaults);
			}

			[Preserve]
			public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
			{
				var o = (KioskFilesPage) instance;
				value = o.Id;
				return true;
			}
		}

		#endregion
	}
}

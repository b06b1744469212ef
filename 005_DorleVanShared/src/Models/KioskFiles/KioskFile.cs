/*
 * A downloadable file belonging to a profile, read from a HAL JSON response and stored in Realm
 * under its numeric Id. Each property reads and writes the Realm store when IsManaged is true, and
 * a private backing field otherwise; PropertyChanged is raised only in the unmanaged case. While
 * JSON is read, the write-only Links setter copies the nested authorization link into
 * AuthorizationUrl. When an unmanaged instance is added to Realm, RealmHelper.CopyToRealm pushes
 * the backing-field values into the managed store. CreateCopy, Equals and GetHashCode all use the
 * same ten values.
 */
#nullable enable
using System;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using Realms.Dynamic;

namespace DorleVan.Shared.Models.KioskFiles
{
	[Preserve(AllMembers = true)]
	public sealed class KioskFile : RealmObject, IRepositoryItem<long>, ICanBeCopied<KioskFile>
	{
		/// <summary>
		/// Backing fields hold values only while the object is unmanaged; once managed, the getters
		/// read Realm and these fields are no longer consulted.
		/// </summary>
		private long id;
		private long profileId;
		private string? title;
		private DateTimeOffset publishedAt;
		private string? description;
		private string? language;
		private string? fileIcon;
		private string? fileType;
		private long fileSize;
		private string? authorizationUrl;

		/// <summary>
		/// Parameterless constructor used by RealmHelper.CreateInstance and available for Json.NET.
		/// </summary>
		[Preserve]
		public KioskFile()
		{
		}

		/// <summary>
		/// Builds an unmanaged instance: IsManaged is false here, so every setter writes its
		/// backing field and raises PropertyChanged.
		/// </summary>
		public KioskFile(
			long id = 0L,
			long profileId = 0L,
			string? title = null,
			string? description = null,
			string? language = null,
			string? authorizationUrl = null,
			string? fileIcon = null,
			string? fileType = null,
			long fileSize = 0L,
			DateTimeOffset publishedAt = default)
		{
			Id = id;
			ProfileId = profileId;
			Title = title;
			Description = description;
			Language = language;
			AuthorizationUrl = authorizationUrl;
			FileIcon = fileIcon;
			FileType = fileType;
			FileSize = fileSize;
			PublishedAt = publishedAt;
		}

		/// <summary>
		/// Arguments are positional and must follow the constructor's order, where AuthorizationUrl
		/// comes before FileIcon. The getters work whether or not this object is managed, so a
		/// managed file yields a detached, unmanaged copy.
		/// </summary>
		public KioskFile CreateCopy() => new(
			Id, ProfileId, Title, Description, Language, AuthorizationUrl, FileIcon, FileType, FileSize, PublishedAt);

		[JsonProperty("id")]
		[PrimaryKey]
		[DoNotNotify]
		public long Id
		{
			// Id is the primary key, so the managed branch uses SetValueUnique instead of
			// SetValue.
			get => IsManaged ? (long) GetValue(nameof(Id)) : id;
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
			// The setter is private, so only the constructor, Json.NET via the JsonProperty
			// attribute, and CopyToRealm assign ProfileId.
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

		[JsonProperty("title")]
		[DoNotNotify]
		public string? Title
		{
			get => IsManaged ? (string?) GetValue(nameof(Title)) : title;
			set
			{
				if (IsManaged)
					SetValue(nameof(Title), value);
				else
				{
					title = value;
					RaisePropertyChanged(nameof(Title));
				}
			}
		}

		[JsonProperty("published_at")]
		[DoNotNotify]
		public DateTimeOffset PublishedAt
		{
			get => IsManaged ? (DateTimeOffset) GetValue(nameof(PublishedAt)) : publishedAt;
			set
			{
				if (IsManaged)
					SetValue(nameof(PublishedAt), value);
				else
				{
					publishedAt = value;
					RaisePropertyChanged(nameof(PublishedAt));
				}
			}
		}

		[JsonProperty("description")]
		[DoNotNotify]
		public string? Description
		{
			get => IsManaged ? (string?) GetValue(nameof(Description)) : description;
			set
			{
				if (IsManaged)
					SetValue(nameof(Description), value);
				else
				{
					description = value;
					RaisePropertyChanged(nameof(Description));
				}
			}
		}

		[JsonProperty("language")]
		[DoNotNotify]
		public string? Language
		{
			get => IsManaged ? (string?) GetValue(nameof(Language)) : language;
			set
			{
				if (IsManaged)
					SetValue(nameof(Language), value);
				else
				{
					language = value;
					RaisePropertyChanged(nameof(Language));
				}
			}
		}

		[JsonProperty("file_icon")]
		[DoNotNotify]
		public string? FileIcon
		{
			get => IsManaged ? (string?) GetValue(nameof(FileIcon)) : fileIcon;
			set
			{
				if (IsManaged)
					SetValue(nameof(FileIcon), value);
				else
				{
					fileIcon = value;
					RaisePropertyChanged(nameof(FileIcon));
				}
			}
		}

		[JsonProperty("file_type")]
		[DoNotNotify]
		public string? FileType
		{
			get => IsManaged ? (string?) GetValue(nameof(FileType)) : fileType;
			set
			{
				if (IsManaged)
					SetValue(nameof(FileType), value);
				else
				{
					fileType = value;
					RaisePropertyChanged(nameof(FileType));
				}
			}
		}

		[JsonProperty("file_size")]
		[DoNotNotify]
		public long FileSize
		{
			get => IsManaged ? (long) GetValue(nameof(FileSize)) : fileSize;
			set
			{
				if (IsManaged)
					SetValue(nameof(FileSize), value);
				else
				{
					fileSize = value;
					RaisePropertyChanged(nameof(FileSize));
				}
			}
		}
		/// <summary>
		/// AuthorizationUrl has no snake_case JSON name; incoming responses fill it through the
		/// Links setter.
		/// </summary>
		[DoNotNotify]
		public string? AuthorizationUrl
		{
			get => IsManaged ? (string?) GetValue(nameof(AuthorizationUrl)) : authorizationUrl;
			set
			{
				if (IsManaged)
					SetValue(nameof(AuthorizationUrl), value);
				else
				{
					authorizationUrl = value;
					RaisePropertyChanged(nameof(AuthorizationUrl));
				}
			}
		}

		/// <summary>
		/// Write-only and marked Ignored, so Realm does not store it. A null link object gives a
		/// null AuthorizationUrl. A link object without authorization_url gives an empty string,
		/// because KioskFileLinks falls back to "".
		/// </summary>
		[JsonProperty("_links")]
		[Ignored]
		public KioskFileLinks Links
		{
			set { AuthorizationUrl = value?.AuthorizationUrl; }
		}

		/// <summary>
		/// String concatenation treats a null FileType as empty, so the text then starts with " (".
		/// </summary>
		public string FileTypeAndSizeText => FileType + " (" + FileSize.ToFileSize() + ")";

		/// <summary>
		/// Maps the icon key to a resource name. Matching is exact and case-sensitive: for example
		/// "pdf" gives ic_file_pdf, while "PDF" or null falls through to ic_file_default.
		/// </summary>
		public string FileIconResource =>
			FileIcon switch
			{
				"archive" => "ic_file_archive",
				"audio" => "ic_file_audio",
				"excel" => "ic_file_excel",
				"image" => "ic_file_image",
				"pdf" => "ic_file_pdf",
				"alt" => "ic_file_alt",
				"video" => "ic_file_video",
				"word" => "ic_file_word",
				_ => "ic_file_default"
			};

		#region IEquatable

		/// <summary>
		/// Shows only Title, FileType and AuthorizationUrl.
		/// </summary>
		public override string ToString() => $"[{nameof(KioskFile)}: {nameof(Title)}={Title}, {nameof(FileType)}={FileType}, {nameof(AuthorizationUrl)}={AuthorizationUrl}]";

		/// <summary>
		/// Value equality compares all ten values as one value tuple; a null or non-KioskFile
		/// argument gives false. Changing this set requires the same change in GetHashCode and
		/// CreateCopy.
		/// </summary>
		public override bool Equals(object obj) => obj is KioskFile o
			&& (Id,  ProfileId, Title, Description, Language, AuthorizationUrl, FileIcon, FileType, FileSize, PublishedAt)
				.Equals((o.Id, o.ProfileId, o.Title,
					o.Description, o.Language, o.AuthorizationUrl, o.FileIcon, o.FileType, o.FileSize, o.PublishedAt));

		public override int GetHashCode() => (Id,  ProfileId, Title, Description, Language, AuthorizationUrl, FileIcon, FileType, FileSize, PublishedAt).GetHashCode();

		#endregion

		#region Json Converter

		public string ToJson() => JsonConvert.SerializeObject(this);

		/// <summary>
		/// Returns null when the input is the JSON literal null.
		/// </summary>
		public static KioskFile? FromJson(string json) => JsonConvert.DeserializeObject<KioskFile>(json);

		#endregion

		#region Realms Object Helper

		/// <summary>
		/// Realm weaving helper that creates instances, copies unmanaged values into the store, and
		/// reports the primary key.
		/// </summary>
		private class RealmHelper : Realms.Weaving.IRealmObjectHelper
		{
			public IRealmObjectBase CreateInstance() => new KioskFile();

			public ManagedAccessor CreateAccessor() => null;

			[Preserve]
			public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
			{
				// Runs once the object is managed, so each setter writes to Realm. With
				// skipDefaults, a field still at 0 or null is skipped and keeps the stored value.
				// Id is not copied here; Realm takes it from TryGetPrimaryKeyValue.
				var o = (KioskFile) instance;
				if (!skipDefaults || o.profileId != 0L)
					o.ProfileId = o.profileId;
				if (!skipDefaults || o.title != null)
					o.Title = o.title;
				// PublishedAt has no default check and is copied even when skipDefaults is true,
				// so an unset value is written as default(DateTimeOffset).
				o.PublishedAt = o.publishedAt;
				if (!skipDefaults || o.description != null)
					o.Description = o.description;
				if (!skipDefaults || o.language != null)
					o.Language = o.language;
				if (!skipDefaults || o.fileIcon != null)
					o.FileIcon = o.fileIcon;
				if (!skipDefaults || o.fileType != null)
					o.FileType = o.fileType;
				if (!skipDefaults || o.fileSize != 0L)
					o.FileSize = o.fileSize;
				if (!skipDefaults || o.authorizationUrl != null)
					o.AuthorizationUrl = o.authorizationUrl;
			}

			[Preserve]
			public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
			{
				var o = (KioskFile) instance;
				// Always succeeds; an Id left at the constructor default of 0 is returned as the
				// key unchanged.
				value = o.Id;
				return true;
			}
		}

		#endregion
	}
}

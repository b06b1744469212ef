/*
 * Describes a downloadable file offered to a profile: it is read from API JSON with snake_case
 * names, kept in a Realm database keyed by Id, and shown through display helpers for its icon and
 * its type-and-size text. The nested _links object is not stored; its setter copies only the
 * authorization link into AuthorizationUrl. Persisted properties use private fields while
 * unmanaged and the Realm record once managed, and RealmHelper.CopyToRealm moves the fields across
 * when the file is added to a Realm. CreateCopy, Equals and GetHashCode all work over the same ten
 * persisted values, and ToJson and FromJson round-trip the file through Newtonsoft.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using System;

namespace DorleVan.Models.KioskFiles {

    [Preserve(AllMembers = true, Conditional = false)]
    [Woven(typeof(KioskFile.RealmHelper))]
    public sealed class KioskFile : RealmObject, IRepositoryItem<long>, ICanBeCopied<KioskFile> {

        /// <summary>
        /// These fields hold values only until the object is managed; afterwards the getters read
        /// the Realm and setters write there, leaving the fields as they were.
        /// </summary>
        private long id;
        private long profileId;
        private string title;
        private DateTimeOffset publishedAt;
        private string description;
        private string language;
        private string fileIcon;
        private string fileType;
        private long fileSize;
        private string authorizationUrl;

        [Realms.PrimaryKey]
        [JsonProperty("id"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long Id {
            get {
                return IsManaged ? (long) GetValue("Id") : id;
            }
            set {
                if ( !IsManaged ) {
                    id = value;
                    RaisePropertyChanged(nameof(Id));
                } else SetValueUnique("Id", value);
            }
        }

        /// <summary>
        /// Newtonsoft fills ProfileId through its private setter because the property carries
        /// JsonProperty.
        /// </summary>
        [JsonProperty("profile_id"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long ProfileId {
            get {
                return IsManaged ? (long) GetValue("ProfileId") : profileId;
            }
            private set {
                if ( !IsManaged ) {
                    profileId = value;
                    RaisePropertyChanged(nameof(ProfileId));
                } else SetValue("ProfileId", value);
            }
        }

        [JsonProperty("title"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string Title {
            get {
                return IsManaged ? (string) GetValue("Title") : title;
            }
            set {
                if ( !IsManaged ) {
                    title = value;
                    RaisePropertyChanged(nameof(Title));
                } else SetValue("Title", value);
            }
        }

        /// <summary>
        /// When the JSON has no published_at, PublishedAt stays at default(DateTimeOffset).
        /// </summary>
        [JsonProperty("published_at"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public DateTimeOffset PublishedAt {
            get {
                return IsManaged ? (DateTimeOffset) GetValue("PublishedAt") : publishedAt;
            }
            set {
                if ( !IsManaged ) {
                    publishedAt = value;
                    RaisePropertyChanged(nameof(PublishedAt));
                } else SetValue("PublishedAt", value);
            }
        }

        [JsonProperty("description"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string Description {
            get {
                return IsManaged ? (string) GetValue("Description") : description;
            }
            set {
                if ( !IsManaged ) {
                    description = value;
                    RaisePropertyChanged(nameof(Description));
                } else SetValue("Description", value);
            }
        }

        [JsonProperty("language"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string Language {
            get {
                return IsManaged ? (string) GetValue("Language") : language;
            }
            set {
                if ( !IsManaged ) {
                    language = value;
                    RaisePropertyChanged(nameof(Language));
                } else SetValue("Language", value);
            }
        }

        [JsonProperty("file_icon"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FileIcon {
            get {
                return IsManaged ? (string) GetValue("FileIcon") : fileIcon;
            }
            set {
                if ( !IsManaged ) {
                    fileIcon = value;
                    RaisePropertyChanged(nameof(FileIcon));
                } else SetValue("FileIcon", value);
            }
        }

        [JsonProperty("file_type"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string FileType {
            get {
                return IsManaged ? (string) GetValue("FileType") : fileType;
            }
            set {
                if ( !IsManaged ) {
                    fileType = value;
                    RaisePropertyChanged(nameof(FileType));
                } else SetValue("FileType", value);
            }
        }

        [JsonProperty("file_size"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long FileSize {
            get {
                return IsManaged ? (long) GetValue("FileSize") : fileSize;
            }
            set {
                if ( !IsManaged ) {
                    fileSize = value;
                    RaisePropertyChanged(nameof(FileSize));
                } else SetValue("FileSize", value);
            }
        }

        /// <summary>
        /// AuthorizationUrl has no JSON name, so API payloads set it only through Links; ToJson
        /// writes it under its property name and FromJson reads it back by that name.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public string AuthorizationUrl {
            get {
                return IsManaged ? (string) GetValue("AuthorizationUrl") : authorizationUrl;
            }
            set {
                if ( !IsManaged ) {
                    authorizationUrl = value;
                    RaisePropertyChanged(nameof(AuthorizationUrl));
                } else SetValue("AuthorizationUrl", value);
            }
        }

        /// <summary>
        /// Write-only and excluded from Realm, so receiving _links stores just the authorization
        /// link. A _links object without authorization_url gives an empty string, while a null
        /// _links sets AuthorizationUrl to null.
        /// </summary>
        [Ignored]
        [JsonProperty("_links")]
        public KioskFileLinks Links {
            set {
                AuthorizationUrl = value?.AuthorizationUrl;
            }
        }

        /// <summary>
        /// The size text comes from the ToFileSize extension; FileType is inserted as it stands, so
        /// a null type leaves only the parenthesised size.
        /// </summary>
        public string FileTypeAndSizeText => $"{FileType} ({FileSize.ToFileSize()})";

        /// <summary>
        /// Maps the API's icon name to a resource name by exact, case-sensitive match: "pdf" gives
        /// "ic_file_pdf", while "PDF", null or any unlisted name gives "ic_file_default".
        /// </summary>
        public string FileIconResource =>
            FileIcon switch {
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

        /// <summary>
        /// Used by Newtonsoft and by RealmHelper.CreateInstance; a call with no arguments binds
        /// here rather than to the all-optional constructor below.
        /// </summary>
        [Preserve]
        public KioskFile() { }

        /// <summary>
        /// Every argument is optional and is assigned through its property, so on the new,
        /// unmanaged instance each value lands in its field and raises PropertyChanged.
        /// </summary>
        public KioskFile(
            long id = 0L,
            long profileId = 0L,
            string title = null,
            string description = null,
            string language = null,
            string authorizationUrl = null,
            string fileIcon = null,
            string fileType = null,
            long fileSize = 0,
            DateTimeOffset publishedAt = default
        ) {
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
        /// Produces a new unmanaged file with the same ten values; Links has no getter and takes no
        /// part, but its effect is carried over in AuthorizationUrl.
        /// </summary>
        public KioskFile CreateCopy() =>
            new KioskFile(
                id: Id,
                profileId: ProfileId,
                title: Title,
                description: Description,
                language: Language,
                authorizationUrl: AuthorizationUrl,
                fileIcon: FileIcon,
                fileType: FileType,
                fileSize: FileSize,
                publishedAt: PublishedAt
            );

        /// <summary>
        /// Compares the ten values as tuples, element by element with default equality: strings
        /// ordinally and case-sensitively, and PublishedAt by instant, so 12:00+00:00 equals
        /// 14:00+02:00.
        /// </summary>
        public override bool Equals(object obj) {
            var copy = obj as KioskFile;
            return copy != null &&
                ( Id, ProfileId, Title, Description, Language, AuthorizationUrl, FileIcon, FileType, FileSize, PublishedAt )
                .Equals(
                    ( copy.Id, copy.ProfileId, copy.Title, copy.Description, copy.Language, copy.AuthorizationUrl,
                    copy.FileIcon, copy.FileType, copy.FileSize, copy.PublishedAt )
                );
        }

        /// <summary>
        /// Hashes the same tuple that Equals compares, so equal files share a hash; null strings in
        /// it are allowed.
        /// </summary>
        public override int GetHashCode() =>
            ( Id, ProfileId, Title, Description, Language, AuthorizationUrl, FileIcon, FileType, FileSize, PublishedAt ).GetHashCode();

        public override string ToString() => $"[{nameof(KioskFile)}: Title={Title}, FileType={FileType}, AuthorizationUrl={AuthorizationUrl}]";

        public string ToJson() => JsonConvert.SerializeObject( this );

        public static KioskFile FromJson( string json ) => JsonConvert.DeserializeObject<KioskFile>( json );

        /// <summary>
        /// Realm uses this helper to create KioskFile instances, to copy unmanaged field values
        /// into storage and to read the primary key.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper {

            public Realms.IRealmObjectBase CreateInstance() => new KioskFile();

            public Realms.ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm( Realms.IRealmObjectBase instance, bool update, bool skipDefaults ) {
                // Id is not copied here; the key is taken from TryGetPrimaryKeyValue.
                var obj = (KioskFile) instance;
                // With skipDefaults set, zero numbers and null strings are not written, so those
                // members keep their stored values.
                if ( !skipDefaults || obj.profileId != default(long) ) {
                    obj.ProfileId = obj.profileId;
                }
                if ( !skipDefaults || obj.title != default(string) ) {
                    obj.Title = obj.title;
                }
                // PublishedAt has no default check and is written every time, even when it is
                // default(DateTimeOffset).
                obj.PublishedAt = obj.publishedAt;
                if ( !skipDefaults || obj.description != default(string) ) {
                    obj.Description = obj.description;
                }
                if ( !skipDefaults || obj.language != default(string) ) {
                    obj.Language = obj.language;
                }
                if ( !skipDefaults || obj.fileIcon != default(string) ) {
                    obj.FileIcon = obj.fileIcon;
                }
                if ( !skipDefaults || obj.fileType != default(string) ) {
                    obj.FileType = obj.fileType;
                }
                if ( !skipDefaults || obj.fileSize != default(long) ) {
                    obj.FileSize = obj.fileSize;
                }
                if ( !skipDefaults || obj.authorizationUrl != default(string) ) {
                    obj.AuthorizationUrl = obj.authorizationUrl;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue( Realms.IRealmObjectBase instance, out object value ) {
                var obj = (KioskFile) instance;
                value = obj.Id;
                return true;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }

}

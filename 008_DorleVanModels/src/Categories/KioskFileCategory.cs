/*
 * Describes a kiosk file category as a Realm object filled from JSON, where write-only helper
 * setters turn the nullable parent_id and the _links block into plain stored values. Assigning a
 * Topic stamps the category's current Id, Name and type name onto it. Copying, equality and
 * hashing use the same six fields, which leave out Topic.
 */
using Newtonsoft.Json;
using DorleVan.Models.Categories.Topics;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Categories
{
    [Preserve(AllMembers = true)]
    public sealed class KioskFileCategory : RealmObject, IRepositoryItem<long>, ITreeMenuCellData<long>, ICanBeCopied<KioskFileCategory>
    {
        public const long FakeRootId = int.MinValue;

        public KioskFileCategory() { }

        public KioskFileCategory(long id, long parentId = -1, long profileId = 0, string name = null, int position = 0, string kioskFilesUrl = null, Topic topic = null)
        {
            Id = id;
            ParentId = parentId;
            ProfileId = profileId;
            Name = name;
            Position = position;
            KioskFilesUrl = kioskFilesUrl;
            Topic = topic;
        }

        public KioskFileCategory CreateCopy()
        {
            // Topic stays null in the copy, since the constructor passes a null topic and the
            // Topic setter ignores null.
            return new KioskFileCategory(Id, ParentId, ProfileId, Name, Position, KioskFilesUrl);
        }

        public override bool Equals(object obj)
        {
            // Reading a deleted or invalidated Realm object throws, so such an object compares as
            // unequal instead of failing.
            try
            {
                return obj is KioskFileCategory comparee &&
                       (Id, ParentId, ProfileId, Name, Position, KioskFilesUrl) == (comparee.Id, comparee.ParentId, comparee.ProfileId, comparee.Name, comparee.Position, comparee.KioskFilesUrl);
            }
            catch (Realms.Exceptions.RealmInvalidObjectException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return (Id, ParentId, ProfileId, Name, Position, KioskFilesUrl).GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(KioskFileCategory)}: {nameof(Id)}={Id}, {nameof(ParentId)}={ParentId}, {nameof(ProfileId)}={ProfileId}, {nameof(Name)}={Name}]";
        }

        #region properties

        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Maps a null parent_id to -1, matching the constructor default; Realm skips this property
        /// and stores ParentId.
        /// </summary>
        [Ignored]
        [JsonProperty(PropertyName = "parent_id")]
        private object BoxedParentId { set => ParentId = (long?)value ?? -1; }

        public long ParentId { get; private set; }

        [JsonProperty(PropertyName = "profile_id")]
        public long ProfileId { get; private set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; private set; }

        [JsonIgnore]
        public string Title => Name;

        [JsonProperty(PropertyName = "position")]
        public int Position { get; private set; }

        /// <summary>
        /// Copies the downloads href into KioskFilesUrl: null when _links is null, an empty string
        /// when it lacks a downloads link.
        /// </summary>
        [Ignored]
        [JsonProperty(PropertyName = "_links")]
        public KioskFileCategoryLinks Links { set => KioskFilesUrl = value?.KioskFilesUrl; }

        [JsonProperty(PropertyName = "topic")]
        public Topic Topic
        {
            get => Topic_;
            set
            {
                // A null value is ignored and any earlier Topic stays. Id and Name are read at
                // assignment, so if they are set after topic the stamp keeps their earlier values,
                // 0 and null on a fresh object.
                if (value is Topic topic)
                {
                    Topic_ = topic;
                    Topic_.CategoryId = Id;
                    Topic_.CategoryName = Name;
                    Topic_.CategoryType = GetType().Name;
                }
            }
        }

        #endregion properties

        #region properties - internal

        [JsonIgnore]
        private Topic Topic_ { get; set; }

        public string KioskFilesUrl { get; private set; }

        #endregion properties - internal
    }

    public sealed class KioskFileCategoryLinks
    {
        [JsonProperty(PropertyName = "downloads")]
        public JsonHalLink KioskFilesLink { get; private set; }

        public string KioskFilesUrl => KioskFilesLink?.Href ?? "";
    }
}

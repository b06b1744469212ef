/*
 * Holds one cover category as a Realm object, stored under the schema name Category, that is also
 * filled from HAL-style JSON and used as a tree node. Each persisted property reads and writes the
 * Realm row while managed, and a private field plus a change notification while unmanaged. The
 * JSON parent id, the links block with its two edition URLs, and the topic go through write-only
 * helpers, and the topic is stamped with this category's identity. Unlike the article category,
 * copying, equality and hashing also include the topic.
 */
using System;
using Newtonsoft.Json;
using PropertyChanged;
using DorleVan.Models.Categories.Topics;
using Realms;
using Realms.Exceptions;
using TreeMenuView.Shared.Models;

namespace DorleVan.Models.Categories
{
    [Preserve(AllMembers = true)]
    [MapTo("Category")]
    public sealed class CoverCategory : RealmObject, IRepositoryItem<long>, ITreeMenuCellData<long>, ITreeNodeData<long>, ICanBeCopied<CoverCategory>
    {
        /// <summary>
        /// Int32.MinValue stored as a long, that is -2147483648.
        /// </summary>
        public const long FakeRootId = Int32.MinValue;

        private long _id;
        private long _parentId;
        private long _profileId;
        private string _name;
        private int _weight;
        private bool _isNewsstandCover;
        private Topic _topic;
        private string _coversUrl;
        private string _userCoversUrl;

        #region Properties

        [JsonIgnore]
        public string Title => Name;

        #endregion

        #region Constructors

        /// <summary>
        /// Realm and Json.NET create instances through this parameterless constructor; every field
        /// keeps its default until set.
        /// </summary>
        public CoverCategory()
        {
        }

        /// <summary>
        /// parentId defaults to -1, matching a JSON null parent_id; Topic is assigned last so its
        /// stamp sees the Id and Name set just above.
        /// </summary>
        public CoverCategory(
            long id,
            long parentId = -1,
            long profileId = 0,
            string name = null,
            int weight = 0,
            bool isNewsstandCover = false,
            string coversUrl = null,
            string userCoversUrl = null,
            Topic topic = null)
        {
            Id = id;
            ParentId = parentId;
            ProfileId = profileId;
            Name = name;
            Weight = weight;
            IsNewsstandCover = isNewsstandCover;
            CoversUrl = coversUrl;
            UserCoversUrl = userCoversUrl;
            Topic = topic;
        }

        public CoverCategory CreateCopy()
        {
            // The topic is copied too. Passing it to the constructor restamps the copied topic
            // with the copy's Id and Name, which equal this one's.
            return new CoverCategory(
                Id,
                ParentId,
                ProfileId,
                Name,
                Weight,
                IsNewsstandCover,
                CoversUrl,
                UserCoversUrl,
                Topic?.CreateCopy());
        }

        #endregion

        #region Object members

        public override bool Equals(object obj)
        {
            // Compares nine values, Topic included, and Topic goes through its own == operator
            // inside the tuple comparison. A deleted or invalidated managed object throws
            // RealmInvalidObjectException on read, which is reported as not equal.
            try
            {
                var item = obj as CoverCategory;
                return item != null && 
                       (Id, ParentId, ProfileId, Name, Weight, IsNewsstandCover, CoversUrl, UserCoversUrl, Topic) ==
                       (item.Id, item.ParentId, item.ProfileId, item.Name, item.Weight, item.IsNewsstandCover, item.CoversUrl, item.UserCoversUrl, item.Topic);
            }
            catch (RealmInvalidObjectException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the same nine values as Equals, so the topic's hash takes part.
            return (Id, ParentId, ProfileId, Name, Weight, IsNewsstandCover, CoversUrl, UserCoversUrl, Topic).GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(CoverCategory)}: {nameof(Id)}={Id}, {nameof(ParentId)}={ParentId}, {nameof(ProfileId)}={ProfileId}, {nameof(Name)}={Name}]";
        }

        #endregion

        #region Realm-backed properties

        /// <summary>
        /// While managed, the setter writes through SetValueUnique, Realm's primary-key write;
        /// DoNotNotify stops the weaver from adding a second notification.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        [DoNotNotify]
        public long Id
        {
            get { return IsManaged ? (long) GetValue(nameof(Id)) : _id; }
            set
            {
                if (IsManaged)
                    SetValueUnique(nameof(Id), value);
                else
                {
                    _id = value;
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        /// <summary>
        /// Write-only, not persisted: "parent_id": null sets ParentId to -1, "parent_id": 12 sets
        /// 12.
        /// </summary>
        [Ignored]
        [JsonProperty("parent_id")]
        private object BoxedParentId { set => ParentId = (long?) value ?? -1; }

        [DoNotNotify]
        public long ParentId
        {
            get { return IsManaged ? (long) GetValue(nameof(ParentId)) : _parentId; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(ParentId), value);
                else
                {
                    _parentId = value;
                    RaisePropertyChanged(nameof(ParentId));
                }
            }
        }

        /// <summary>
        /// The private setter still gets JSON values because JsonProperty marks the property.
        /// </summary>
        [JsonProperty("profile_id")]
        [DoNotNotify]
        public long ProfileId
        {
            get { return IsManaged ? (long) GetValue(nameof(ProfileId)) : _profileId; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(ProfileId), value);
                else
                {
                    _profileId = value;
                    RaisePropertyChanged(nameof(ProfileId));
                }
            }
        }

        [JsonProperty("name")]
        [DoNotNotify]
        public string Name
        {
            get { return IsManaged ? (string) GetValue(nameof(Name)) : _name; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(Name), value);
                else
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        [JsonProperty("weight")]
        [DoNotNotify]
        public int Weight
        {
            get { return IsManaged ? (int) GetValue(nameof(Weight)) : _weight; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(Weight), value);
                else
                {
                    _weight = value;
                    RaisePropertyChanged(nameof(Weight));
                }
            }
        }

        /// <summary>
        /// Filled from the newsstand_cover flag; a new object whose JSON lacks it keeps false.
        /// </summary>
        [JsonProperty("newsstand_cover")]
        [DoNotNotify]
        public bool IsNewsstandCover
        {
            get { return IsManaged ? (bool) GetValue(nameof(IsNewsstandCover)) : _isNewsstandCover; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(IsNewsstandCover), value);
                else
                {
                    _isNewsstandCover = value;
                    RaisePropertyChanged(nameof(IsNewsstandCover));
                }
            }
        }

        [Ignored]
        [JsonProperty("_links")]
        public CoverCategoryLinks Links
        {
            // Write-only and not persisted: copies both edition hrefs. A missing link inside the
            // block gives an empty string; a null block sets both URLs to null.
            set
            {
                CoversUrl = value?.CoversUrl;
                UserCoversUrl = value?.UserCoversUrl;
            }
        }

        [JsonProperty("topic")]
        public Topic Topic
        {
            get => Topic_;
            // A null value is ignored. A non-null topic is stored and stamped with the current Id,
            // Name and GetType().Name, which is "CoverCategory", not the Realm name Category.
            set
            {
                if (value != null)
                {
                    Topic_ = value;
                    Topic_.CategoryId = Id;
                    Topic_.CategoryName = Name;
                    Topic_.CategoryType = GetType().Name;
                }
            }
        }

        /// <summary>
        /// Persisted topic link; JsonIgnore leaves JSON to go through Topic so the stamp is
        /// applied.
        /// </summary>
        [JsonIgnore]
        [DoNotNotify]
        private Topic Topic_
        {
            get { return IsManaged ? (Topic) GetValue(nameof(Topic_)) : _topic; }
            set
            {
                if (IsManaged)
                    SetValue(nameof(Topic_), value);
                else
                {
                    _topic = value;
                    RaisePropertyChanged(nameof(Topic_));
                }
            }
        }

        /// <summary>
        /// CoversUrl and UserCoversUrl have no JsonProperty; they arrive only through Links or the
        /// constructor.
        /// </summary>
        [DoNotNotify]
        public string CoversUrl
        {
            get { return IsManaged ? (string) GetValue(nameof(CoversUrl)) : _coversUrl; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(CoversUrl), value);
                else
                {
                    _coversUrl = value;
                    RaisePropertyChanged(nameof(CoversUrl));
                }
            }
        }

        [DoNotNotify]
        public string UserCoversUrl
        {
            get { return IsManaged ? (string) GetValue(nameof(UserCoversUrl)) : _userCoversUrl; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(UserCoversUrl), value);
                else
                {
                    _userCoversUrl = value;
                    RaisePropertyChanged(nameof(UserCoversUrl));
                }
            }
        }

        #endregion
    }
}

/*
 * Holds one article category as a Realm object that can also be filled from HAL-style JSON and
 * shown as a tree node. Each persisted property reads and writes the Realm row while the object is
 * managed. While it is unmanaged, the property uses a private field and raises a change
 * notification, so the same instance works before and after it is added to a realm. JSON fields
 * that do not map one to one go through write-only helpers: a nullable parent id, the links block
 * that yields the articles URL, and the topic, which is stamped with this category's identity when
 * assigned.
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
    /// <summary>
    /// Model of article category
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class ArticleCategory : RealmObject, IRepositoryItem<long>, ITreeMenuCellData<long>, ITreeNodeData<long>, ICanBeCopied<ArticleCategory>
    {
        /// <summary>
        /// Int32.MinValue stored as a long, that is -2147483648.
        /// </summary>
        public const long FakeRootId = Int32.MinValue;

        private long _id;
        private long _parentId;
        private long _profileId;
        private string _name;
        private int _position;
        private Topic _topic;
        private string _articlesUrl;

        /// <summary>
        /// Exposes Name under another name; JsonIgnore keeps it out of JSON in both directions.
        /// </summary>
        [JsonIgnore]
        public string Title => Name;

        /// <summary>
        /// Realm and Json.NET create instances through this parameterless constructor; every field
        /// stays at its default until set.
        /// </summary>
        public ArticleCategory()
        {
        }

        /// <summary>
        /// parentId defaults to -1, the same value BoxedParentId gives a JSON null parent.
        /// </summary>
        public ArticleCategory(long id,
            long parentId = -1,
            long profileId = 0,
            string name = null,
            int position = 0,
            string articlesUrl = null,
            Topic topic = null)
        {
            // Assigns through the properties, so an unmanaged instance fills its backing fields;
            // Id and Name come before Topic so the topic setter stamps the right category id and
            // name.
            Id = id;
            ParentId = parentId;
            ProfileId = profileId;
            Name = name;
            Position = position;
            ArticlesUrl = articlesUrl;
            Topic = topic;
        }

        public ArticleCategory CreateCopy()
        {
            // The copy carries the six scalar values but no topic, so its Topic is null; it is
            // always a new unmanaged object, even when this one is managed.
            return new ArticleCategory(
                Id,
                ParentId,
                ProfileId,
                Name,
                Position,
                ArticlesUrl);
        }

        public override bool Equals(object obj)
        {
            // Reading a property of a managed object that was deleted or whose realm is no longer
            // valid throws RealmInvalidObjectException, which is reported here as not equal.
            try
            {
                var item = obj as ArticleCategory;
                // Tuple == compares element by element over the six scalar values, Topic excluded,
                // so strings compare by value and two nulls are equal.
                return item != null &&
                       (Id, ParentId, ProfileId, Name, Position, ArticlesUrl) ==
                       (item.Id, item.ParentId, item.ProfileId, item.Name, item.Position, item.ArticlesUrl);
            }
            catch (RealmInvalidObjectException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the same six values that Equals compares, so equal categories hash alike.
            return (Id, ParentId, ProfileId, Name, Position, ArticlesUrl).GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(ArticleCategory)}: {nameof(Id)}={Id}, {nameof(ParentId)}={ParentId}, {nameof(ProfileId)}={ProfileId}, {nameof(Name)}={Name}]";
        }

        #region Realm-backed properties

        /// <summary>
        /// While managed, the setter uses SetValueUnique, Realm's primary-key write, instead of
        /// SetValue. DoNotNotify keeps the PropertyChanged weaver from adding its own notification,
        /// since the unmanaged branch raises one itself.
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
        /// Write-only JSON entry for parent_id that Realm does not persist: a JSON null becomes -1,
        /// any other value is cast to long. Example: "parent_id": null gives ParentId -1,
        /// "parent_id": 7 gives 7.
        /// </summary>
        [Ignored]
        [JsonProperty("parent_id")]
        private object BoxedParentId { set => ParentId = (long?) value ?? -1; }

        /// <summary>
        /// Has no JsonProperty of its own, so JSON reaches it only through BoxedParentId.
        /// </summary>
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
        /// The private setter still receives JSON values because the property carries JsonProperty.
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

        [JsonProperty("position")]
        [DoNotNotify]
        public int Position
        {
            get { return IsManaged ? (int) GetValue(nameof(Position)) : _position; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(Position), value);
                else
                {
                    _position = value;
                    RaisePropertyChanged(nameof(Position));
                }
            }
        }

        /// <summary>
        /// Write-only and not persisted: it only copies the articles href into ArticlesUrl. A links
        /// block with no articles link gives an empty string; a null block gives null.
        /// </summary>
        [Ignored]
        [JsonProperty("_links")]
        public ArticleCategoryLinks Links
        {
            set => ArticlesUrl = value?.ArticlesUrl;
        }

        [JsonProperty("topic")]
        public Topic Topic
        {
            get => Topic_;
            // A null value is ignored, so a topic cannot be cleared here. A non-null topic is
            // stored, then given this category's Id, Name and runtime type name
            // ("ArticleCategory") as they stand at that moment, so if JSON sets topic before id or
            // name the stamp holds the earlier values.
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
        /// Persisted link to the topic; JsonIgnore sends JSON through Topic instead, so the
        /// stamping runs on every JSON assignment.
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
        /// Has no JsonProperty; it is filled only from Links or the constructor.
        /// </summary>
        [DoNotNotify]
        public string ArticlesUrl
        {
            get { return IsManaged ? (string) GetValue(nameof(ArticlesUrl)) : _articlesUrl; }
            private set
            {
                if (IsManaged)
                    SetValue(nameof(ArticlesUrl), value);
                else
                {
                    _articlesUrl = value;
                    RaisePropertyChanged(nameof(ArticlesUrl));
                }
            }
        }

        #endregion
    }
}

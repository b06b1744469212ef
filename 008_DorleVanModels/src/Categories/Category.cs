/*
 * Models a category read from JSON via Newtonsoft and stored in Realm under the primary key Id.
 * Write-only JSON members marked Ignored turn the incoming parent_id and _links values into the
 * stored ParentId and CoversUrl. The nested helper lets Realm create instances, copy values in and
 * read the key, while CreateCopy and the tuple-based equality duplicate or compare a category
 * together with its topic.
 */
#nullable enable
using System;
using Newtonsoft.Json;
using DorleVan.Models.Categories;
using DorleVan.Models.Categories.Topics;
using Realms;
using TreeMenuView.Shared.Models;

namespace DorleVan.Models.Categories
{
    [Preserve(AllMembers = true)]
    [Woven(typeof(RealmHelper))]
    public sealed class Category : RealmObject, IRepositoryItem<long>, ITreeMenuCellData<long>, TreeMenuView.Shared.Models.ITreeNodeData<long>, ICanBeCopied<Category>
    {
        #region Constructors
        [Preserve]
        public Category() { }

        public Category(long id, long parentId = -1, string? name = null, int weight = 0, bool isNewsstandCover = false, string? coversUrl = null, Topic? topic = null)
        {
            Id = id;
            ParentId = parentId;
            Name = name;
            Weight = weight;
            IsNewsstandCover = isNewsstandCover;
            CoversUrl = coversUrl;
            // Topic is assigned last because its setter copies the current Id and Name into the
            // topic.
            Topic = topic;
        }
        #endregion

        /// <summary>
        /// int.MinValue widened to long, so it differs from the -1 used when a category has no
        /// parent.
        /// </summary>
        public const long FakeRootId = int.MinValue;

        public Category CreateCopy() => new Category(Id, ParentId, Name, Weight, IsNewsstandCover, CoversUrl, Topic?.CreateCopy());

        #region Primary Key
        [JsonProperty("id")]
        [PrimaryKey]
        public long Id { get; set; }
        #endregion

        [Ignored]
        [JsonProperty("parent_id")]
        private object? BoxedParentId
        {
            // A JSON null gives -1, the same value the constructor defaults to; for example, 7
            // gives 7.
            set => ParentId = (long?)value ?? -1;
        }

        public long ParentId { get; private set; }

        [JsonProperty("name")]
        public string? Name { get; private set; }

        [JsonIgnore]
        public string? Title => Name;

        [JsonProperty("weight")]
        public int Weight { get; private set; }

        [JsonProperty("newsstand_cover")]
        public bool IsNewsstandCover { get; private set; }

        [Ignored]
        [JsonProperty("_links")]
        public CategoryLinks Links
        {
            // A null links object leaves CoversUrl null, while links without an editions entry
            // give an empty string.
            set => CoversUrl = value?.CoversUrl;
        }

        [JsonProperty("topic")]
        public Topic? Topic
        {
            get => Topic_;
            // A null value is ignored, so this setter never clears an existing topic; a non-null
            // topic is stamped with this category's Id and Name as they stand at assignment.
            set
            {
                if (value != null)
                {
                    Topic_ = value;
                    Topic_.CategoryId = Id;
                    Topic_.CategoryName = Name;
                }
            }
        }

        [JsonIgnore]
        private Topic? Topic_ { get; set; }

        public string? CoversUrl { get; private set; }

        #region Object overrides
        public override bool Equals(object? obj)
        {
            return obj is Category category ? Equals(category) : false;
        }

        /// <summary>
        /// All stored fields are compared as a tuple, with Topic compared by its own Equals;
        /// GetHashCode uses the same fields, so equal categories hash alike.
        /// </summary>
        private bool Equals(Category other) => (Id, ParentId, Name, Weight, IsNewsstandCover, CoversUrl, Topic).Equals(
            (other.Id, other.ParentId, other.Name, other.Weight, other.IsNewsstandCover, other.CoversUrl, other.Topic));

        public override int GetHashCode() => (Id, ParentId, Name, Weight, IsNewsstandCover, CoversUrl, Topic).GetHashCode();

        public override string ToString() => string.Format($"[Category: Id={Id}, ParentId={ParentId}, Name={Name}");
        #endregion

        #region Weaving helper
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper() { }

            public RealmObject CreateInstance() => new Category();

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var @this = (Category)instance;
                // Each property is reassigned to itself so that its setter writes the value into
                // the managed object; with skipDefaults set, fields still at their default, such
                // as a Weight of 0, are skipped. Id is not copied here because Realm reads it
                // through TryGetPrimaryKeyValue.
                if (!skipDefaults || @this.ParentId != default) @this.ParentId = @this.ParentId;
                if (!skipDefaults || @this.Name != default) @this.Name = @this.Name;
                if (!skipDefaults || @this.Weight != default) @this.Weight = @this.Weight;
                if (!skipDefaults || @this.IsNewsstandCover != default) @this.IsNewsstandCover = @this.IsNewsstandCover;
                // The topic is added to the same realm, updating an existing row when update is
                // true, before the link is stored in Topic_.
                if (@this.Topic != null)
                    @this.Realm.Add(@this.Topic, update);
                @this.Topic_ = @this.Topic;
                if (!skipDefaults || @this.CoversUrl != default) @this.CoversUrl = @this.CoversUrl;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object? value)
            {
                var @this = (Category)instance;
                value = @this.Id;
                return true;
            }
        }
        #endregion
    }

    #region API classes
    public sealed class CategoryLinks
    {
        [JsonProperty("editions")]
        public JsonHalLink? EditionsLink { get; private set; }

        /// <summary>
        /// Falls back to an empty string when the editions link or its Href is missing.
        /// </summary>
        public string CoversUrl => EditionsLink?.Href ?? "";
    }
    #endregion
}

/*
 * Stores one topic as a Realm object keyed by Id. Its layout fields are filled from JSON, while
 * its three category fields are set from inside the assembly. Equality and hashing are by value
 * over all ten fields. CreateCopy rebuilds the same values through the full constructor, giving a
 * new object that belongs to no Realm.
 */
using System;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Categories.Topics
{
    [Preserve(AllMembers = true)]
    public sealed class Topic : RealmObject, IRepositoryItem<long>, ICanBeCopied<Topic>
    {
        /// <summary>
        /// Realm needs a parameterless constructor to build objects it reads back, and Preserve
        /// keeps the linker from removing it.
        /// </summary>
        [Preserve]
        public Topic()
        {
        }

        /// <summary>
        /// Every argument has a default, so ids fall back to 0 and strings to null when left out.
        /// </summary>
        public Topic(
            long id = 0,
            long profileId = 0,
            int position = 0,
            string imageUrl = null,
            string displayMode = null,
            string backgroundColor = null,
            string gravity = null,
            long categoryId = 0,
            string categoryName = null,
            string categoryType = null)
        {
            Id = id;
            ProfileId = profileId;
            Position = position;
            ImageUrl = imageUrl;
            DisplayMode = displayMode;
            BackgroundColor = backgroundColor;
            Gravity = gravity;
            CategoryId = categoryId;
            CategoryName = categoryName;
            CategoryType = categoryType;
        }

        /// <summary>
        /// Arguments follow the constructor's order. A new field must be added here, in GetHashCode
        /// and in Equals together, or copies and comparisons will differ.
        /// </summary>
        public Topic CreateCopy() => new Topic(
            Id, ProfileId, Position, ImageUrl, DisplayMode, BackgroundColor, Gravity,
            CategoryId, CategoryName, CategoryType);

        public override int GetHashCode()
            => (Id, ProfileId, Position, ImageUrl, DisplayMode, BackgroundColor, Gravity,
                CategoryId, CategoryName, CategoryType).GetHashCode();

        /// <summary>
        /// Compares the two objects field by field through ValueTuple equality, so two copies
        /// holding the same data are equal. This includes the category fields, which JSON never
        /// sets.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is Topic other
            && (Id, ProfileId, Position, ImageUrl, DisplayMode, BackgroundColor, Gravity,
                CategoryId, CategoryName, CategoryType)
                .Equals((other.Id, other.ProfileId, other.Position, other.ImageUrl, other.DisplayMode,
                    other.BackgroundColor, other.Gravity, other.CategoryId, other.CategoryName,
                    other.CategoryType));

        public override string ToString()
            => $"[{nameof(Topic)}: {nameof(Id)}={Id}, {nameof(ProfileId)}={ProfileId}, {nameof(Position)}={Position}, {nameof(CategoryType)}={CategoryType}]";

        [Preserve]
        [PrimaryKey]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("id")]
        public long Id { get; set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("profile_id")]
        public long ProfileId { get; set; }

        /// <summary>
        /// Private setters are still written by Newtonsoft.Json because of JsonProperty, and by
        /// Realm when it loads the object.
        /// </summary>
        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("position")]
        public int Position { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("image")]
        public string ImageUrl { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("display_mode")]
        public string DisplayMode { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("background_color")]
        public string BackgroundColor { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("gravity")]
        public string Gravity { get; private set; }

        /// <summary>
        /// JsonIgnore keeps the category fields out of JSON in both directions, and the internal
        /// setter lets code in this assembly attach a topic to its category.
        /// </summary>
        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonIgnore]
        public long CategoryId { get; internal set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonIgnore]
        public string CategoryName { get; internal set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonIgnore]
        public string CategoryType { get; internal set; }
    }
}

/*
 * Holds one topic as a Realm object filled from JSON, keyed by Id. The display fields come from
 * the payload, while CategoryId, CategoryName and CategoryType are kept out of JSON and set
 * through their internal setters, as the category's Topic setter does. CreateCopy, Equals and
 * GetHashCode cover all ten fields, so two topics with the same Id but different category names
 * are unequal.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Categories.Topics
{
    [Preserve(AllMembers = true)]
    public sealed class Topic : RealmObject, IRepositoryItem<long>, ICanBeCopied<Topic>
    {
        public Topic() { }

        public Topic(long id = 0, long profileId = 0, int position = 0, string imageUrl = null, string displayMode = null, string backgroundColor = null, string gravity = null, long categoryId = 0, string categoryName = null, string categoryType = null)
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

        public Topic CreateCopy()
        {
            return new Topic(Id, ProfileId, Position, ImageUrl, DisplayMode, BackgroundColor, Gravity, CategoryId, CategoryName, CategoryType);
        }

        public override int GetHashCode()
        {
            // The three category fields are grouped in a nested tuple; the hash still depends on
            // every one of them.
            return (Id, ProfileId, Position, ImageUrl, DisplayMode, BackgroundColor, Gravity, (CategoryId, CategoryName, CategoryType)).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares element by element, including the nested category tuple; strings compare by
            // value.
            return obj is Topic comparee &&
                   (Id, ProfileId, Position, ImageUrl, DisplayMode, BackgroundColor, Gravity, (CategoryId, CategoryName, CategoryType)) == (comparee.Id, comparee.ProfileId, comparee.Position, comparee.ImageUrl, comparee.DisplayMode, comparee.BackgroundColor, comparee.Gravity, (comparee.CategoryId, comparee.CategoryName, comparee.CategoryType));
        }

        public override string ToString()
        {
            // Only four fields are printed, so matching output does not mean Equals is true.
            return $"[{nameof(Topic)}: {nameof(Id)}={Id}, {nameof(ProfileId)}={ProfileId}, {nameof(Position)}={Position}, {nameof(CategoryType)}={CategoryType}]";
        }

        #region properties - JsonElements

        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Unlike the other payload fields, Id and ProfileId have public setters, so callers can
        /// change them after loading.
        /// </summary>
        [JsonProperty(PropertyName = "profile_id")]
        public long ProfileId { get; set; }

        [JsonProperty(PropertyName = "position")]
        public int Position { get; private set; }

        [JsonProperty(PropertyName = "image")]
        public string ImageUrl { get; private set; }

        [JsonProperty(PropertyName = "display_mode")]
        public string DisplayMode { get; private set; }

        [JsonProperty(PropertyName = "background_color")]
        public string BackgroundColor { get; private set; }

        [JsonProperty(PropertyName = "gravity")]
        public string Gravity { get; private set; }

        /// <summary>
        /// Filled in by the owning category, not by JSON; a topic built from JSON alone has 0 and
        /// nulls in these three fields.
        /// </summary>
        [JsonIgnore]
        public long CategoryId { get; internal set; }

        [JsonIgnore]
        public string CategoryName { get; internal set; }

        [JsonIgnore]
        public string CategoryType { get; internal set; }

        #endregion properties - JsonElements
    }
}

/*
 * Holds a category parsed from JSON and persisted with Realm, and exposes it as a tree node
 * through ParentId and WithoutParent. Deserialization goes through write-only setters: the parent
 * id is unboxed, the HAL links are flattened into two stored URL strings, and an attached topic is
 * stamped with this category's id, name and type name. CreateCopy builds a new instance with a
 * copied topic, and equality compares the stored fields as one tuple.
 */
using Realms.Exceptions;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories.Topics;
using Realms;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Models.Categories;

public sealed class CoverCategoryLinks
{
    [JsonProperty("editions")]
    public JsonHalLink EditionsLink { get; private set; }

    [JsonProperty("user_editions")]
    public JsonHalLink UserEditionsLink { get; private set; }

    /// <summary>
    /// Falls back to an empty string when the editions link or its href is missing, and likewise
    /// for the user URL below.
    /// </summary>
    public string CoversUrl => EditionsLink?.Href ?? "";

    public string UserCoversUrl => UserEditionsLink?.Href ?? "";
}

/// <summary>
/// Realm stores this class under the schema name "Category".
/// </summary>
[MapTo("Category")]
[Preserve(AllMembers = true, Conditional = false)]
public sealed class CoverCategory : RealmObject, ICategory<CoverCategory>
{
    public const long FakeRootId = int.MinValue;

    [PrimaryKey]
    [JsonProperty("id")]
    public long Id { get; set; }

    [Ignored]
    [JsonProperty("parent_id")]
    private object BoxedParentId
    {
        // A JSON integer reaches this setter boxed as a long. Null or any other value gives -1,
        // the same value the constructor uses by default for no parent.
        set => ParentId = value is long pid ? pid : -1L;
    }

    public long ParentId { get; private set; }

    [JsonProperty("profile_id")]
    public long ProfileId { get; private set; }

    [JsonProperty("name")]
    public string Name { get; private set; }

    [JsonIgnore]
    public string Title => Name;

    [JsonProperty("weight")]
    public int Weight { get; private set; }

    [JsonIgnore]
    public int Position => Weight;

    [JsonProperty("newsstand_cover")]
    public bool IsNewsstandCover { get; private set; }

    /// <summary>
    /// This property is not stored. When Links itself is null, both URLs become null rather than
    /// the empty strings that CoverCategoryLinks returns for a missing link.
    /// </summary>
    [Ignored]
    [JsonProperty("_links")]
    public CoverCategoryLinks Links
    {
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
        // Id and Name are read at the moment this runs, so they must already be set; the
        // constructor assigns Topic last. A null value is ignored and keeps the current topic.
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

    [JsonIgnore]
    private Topic Topic_ { get; set; }

    public string CoversUrl { get; private set; }

    public string UserCoversUrl { get; private set; }

    public CoverCategory()
    {
    }

    public CoverCategory(
        long id,
        long parentId = -1,
        long profileId = default,
        string name = default,
        int weight = 0,
        bool isNewsstandCover = false,
        string coversUrl = default,
        string userCoversUrl = default,
        Topic topic = default
    )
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

    public CoverCategory CreateCopy() =>
        new(
            id: Id,
            parentId: ParentId,
            profileId: ProfileId,
            name: Name,
            weight: Weight,
            isNewsstandCover: IsNewsstandCover,
            coversUrl: CoversUrl,
            userCoversUrl: UserCoversUrl,
            topic: Topic?.CreateCopy()
        );

    public override bool Equals(object obj)
    {
        try
        {
            // Value tuples compare element by element with each element's default equality, so the
            // Name and URL fields compare as strings and Topic uses its own Equals.
            return obj is CoverCategory other
              && (Id, ParentId, ProfileId, Name, Weight, IsNewsstandCover, CoversUrl, UserCoversUrl, Topic).Equals(
                  (other.Id, other.ParentId, other.ProfileId, other.Name, other.Weight, other.IsNewsstandCover, other.CoversUrl, other.UserCoversUrl, other.Topic)
              );
        }
        catch (RealmInvalidObjectException)
        {
            // Reading properties of a deleted or otherwise invalid Realm object throws, and such a
            // comparison is reported as unequal.
            return false;
        }
    }

    public override int GetHashCode() => (Id, ParentId, ProfileId, Name, Weight, IsNewsstandCover, CoversUrl, UserCoversUrl, Topic).GetHashCode();

    public override string ToString() => $"[{nameof(CoverCategory)}: {nameof(Id)}={Id}, {nameof(ParentId)}={ParentId}, {nameof(ProfileId)}={ProfileId}, {nameof(Name)}={Name}]";

    /// <summary>
    /// Changes this same instance instead of a copy, so the caller gets back the object it called
    /// on, now with ParentId -1.
    /// </summary>
    public ITreeNodeData<long> WithoutParent()
    {
        ParentId = -1;

        return this;
    }
}

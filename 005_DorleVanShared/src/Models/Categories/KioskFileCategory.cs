/*
 * Holds a kiosk-file category parsed from JSON and persisted with Realm, and exposes it as a tree
 * node through ParentId and WithoutParent. The write-only parent id and links setters turn the
 * JSON shape into a stored ParentId and KioskFilesUrl. The Topic setter stamps an incoming topic
 * with this category's id, name and type name. CreateCopy, Equals and GetHashCode use the scalar
 * fields and the URL, and none of them include Topic.
 */
using Realms.Exceptions;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories.Topics;
using Realms;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Models.Categories;

public sealed class KioskFileCategoryLinks
{
    [JsonProperty("downloads")]
    public JsonHalLink KioskFilesLink { get; private set; }

    /// <summary>
    /// Gives an empty string when the downloads link or its href is missing.
    /// </summary>
    public string KioskFilesUrl => KioskFilesLink?.Href ?? "";
}

[Preserve(AllMembers = true, Conditional = false)]
public sealed class KioskFileCategory : RealmObject, ICategory<KioskFileCategory>
{
    public const long FakeRootId = int.MinValue;

    [PrimaryKey]
    [JsonProperty("id")]
    public long Id { get; set; }

    [Ignored]
    [JsonProperty("parent_id")]
    private object BoxedParentId
    {
        // A JSON integer arrives boxed as a long, and null or any other value yields -1.
        set => ParentId = value is long pid ? pid : -1L;
    }

    public long ParentId { get; private set; }

    [JsonProperty("profile_id")]
    public long ProfileId { get; private set; }

    [JsonProperty("name")]
    public string Name { get; private set; }

    [JsonIgnore]
    public string Title => Name;

    [JsonProperty("position")]
    public int Position { get; private set; }

    [Ignored]
    [JsonProperty("_links")]
    public KioskFileCategoryLinks Links
    {
        // When Links is null the stored URL becomes null, not empty.
        set => KioskFilesUrl = value?.KioskFilesUrl;
    }

    [JsonProperty("topic")]
    public Topic Topic
    {
        get => Topic_;
        // Id and Name are copied when the setter runs, so the constructor sets Topic after them. A
        // null value leaves the existing topic untouched.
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

    public string KioskFilesUrl { get; private set; }

    public KioskFileCategory()
    {
    }

    public KioskFileCategory(
        long id,
        long parentId = -1,
        long profileId = default,
        string name = default,
        int position = 0,
        string kioskFilesUrl = default,
        Topic topic = default
    )
    {
        Id = id;
        ParentId = parentId;
        ProfileId = profileId;
        Name = name;
        Position = position;
        KioskFilesUrl = kioskFilesUrl;
        Topic = topic;
    }

    public KioskFileCategory CreateCopy() =>
        new(
            id: Id,
            parentId: ParentId,
            profileId: ProfileId,
            name: Name,
            position: Position,
            kioskFilesUrl: KioskFilesUrl
        );

    public override bool Equals(object obj)
    {
        try
        {
            // Compares the six stored fields in order, with each field's default equality.
            return obj is KioskFileCategory other
              && (Id, ParentId, ProfileId, Name, Position, KioskFilesUrl).Equals(
                  (other.Id, other.ParentId, other.ProfileId, other.Name, other.Position, other.KioskFilesUrl) 
              );
        }
        catch (RealmInvalidObjectException)
        {
            // Reading an invalidated Realm object throws, so such a comparison returns false.
            return false;
        }
    }

    public override int GetHashCode() => (Id, ParentId, ProfileId, Name, Position, KioskFilesUrl).GetHashCode();

    public override string ToString() => $"[{nameof(KioskFileCategory)}: {nameof(Id)}={Id}, {nameof(ParentId)}={ParentId}, {nameof(ProfileId)}={ProfileId}, {nameof(Name)}={Name}]";

    /// <summary>
    /// Sets ParentId on this instance and returns the same object without making a copy.
    /// </summary>
    public ITreeNodeData<long> WithoutParent()
    {
        ParentId = -1;

        return this;
    }
}

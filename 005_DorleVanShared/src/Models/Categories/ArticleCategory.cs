/*
 * Models an article category that Realm stores under Id, that Newtonsoft.Json fills from API
 * fields, and that a tree menu shows as a node linked by Id and ParentId. Write-only setters
 * flatten the incoming JSON: a null parent becomes -1, and the links object is reduced to its
 * articles URL. Assigning a topic stamps it with this category's Id, Name and type name.
 */
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories.Topics;
using PropertyChanged;
using Realms;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Models.Categories;

public sealed class ArticleCategory : RealmObject, ICategory<ArticleCategory>, ITreeMenuCellData<long>
{
    public const long FakeRootId = int.MinValue;

    [Preserve]
    public ArticleCategory() { }

    /// <summary>
    /// Id and Name are assigned before Topic, so the topic setter stamps the values passed here
    /// rather than defaults.
    /// </summary>
    public ArticleCategory(long id, long parentId = -1, long profileId = 0, string? name = null,
        int position = 0, string? articlesUrl = null, Topic? topic = null)
    {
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
        return new(Id, ParentId, ProfileId, Name, Position, ArticlesUrl);
    }

    [SuppressMessage("ReSharper", "NotResolvedInText")]
    public override bool Equals(object? obj)
    {
        try
        {
            // Compares a tuple of six fields. Reading a managed object that Realm has invalidated
            // throws RealmInvalidObjectException, which is treated as not equal.
            return obj is ArticleCategory other
                   && (Id, ParentId, ProfileId, Name, Position, ArticlesUrl) ==
                   (other.Id, other.ParentId, other.ProfileId, other.Name, other.Position, other.ArticlesUrl);
        }
        catch (Realms.Exceptions.RealmInvalidObjectException)
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        return (Id, ParentId, ProfileId, Name, Position, ArticlesUrl).GetHashCode();
    }

    public override string ToString()
    {
        // ReSharper disable StringLiteralTypo
        return $"[{nameof(ArticleCategory)}: {nameof(Id)}={Id}, {nameof(ParentId)}={ParentId}, {nameof(ProfileId)}={ProfileId}, {nameof(Name)}={Name}]"; 
        // ReSharper restore StringLiteralTypo
    }

    public ITreeNodeData<long> WithoutParent()
    {
        // Changes this instance and returns it. -1 is the same value that a missing or null
        // parent_id produces.
        ParentId = -1L;

        return this;
    }

    [PrimaryKey]
    [JsonProperty("id")]
    [DoNotNotify]
    public long Id { get; set; }

    [Ignored] [JsonProperty("parent_id")]
    private object? BoxedParentId
    {
        // A JSON null unboxes to a null long? and becomes -1, so parent_id 5 gives ParentId 5 and
        // null gives -1.
        set => ParentId = (long?)value ?? -1L;
    }

    [DoNotNotify]
    public long ParentId { get; private set; }

    [JsonProperty("profile_id")]
    [DoNotNotify]
    public long ProfileId { get; private set; }

    [JsonProperty("name")]
    [DoNotNotify]
    public string? Name { get; private set; }
    
    [JsonIgnore]
    public string? Title => Name;

    [JsonProperty("position")]
    [DoNotNotify]
    public int Position { get; private set; }

    [Ignored] [JsonProperty("_links")] public ArticleCategoryLinks? Links
    {
        set => ArticlesUrl = value?.ArticlesUrl;
    }

    [JsonProperty("topic")]
    public Topic? Topic
    {
        get => Topic_;
        set
        {
            // A null value is ignored and leaves the stored topic as it was. Id and Name are read
            // at assignment time, so they must already be set.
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
    [DoNotNotify]
    private Topic? Topic_ { get; set; }

    [DoNotNotify]
    public string? ArticlesUrl { get; private set; }
}

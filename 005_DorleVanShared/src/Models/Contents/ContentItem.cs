/*
 * Holds one article of an edition, stored in Realm under its numeric Id and filled from API JSON
 * by Json.NET. Json.NET uses the public parameterless constructor and then sets each attributed
 * property, private setters included. The write-only Links property receives the JSON "_links"
 * object and copies one URL into the persisted ContentViewUrl. FromItemUrl builds a sparse item
 * from only the edition and content tokens found in a URL. The full constructor, CreateCopy,
 * Equals and the JSON helpers all work over the same eighteen stored values.
 */
using PropertyChanged;
using Realms;
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.ComponentModel;

namespace DorleVan.Shared.Models.Contents;

/// <summary>
/// Realm and Json.NET reach these members by reflection, so every member is kept from being removed
/// by the linker.
/// </summary>
[Preserve(AllMembers = true)]
public sealed class ContentItem : RealmObject, IRepositoryItem<long>, ICanBeCopied<ContentItem>
{
    /// <summary>
    /// Each token is the text after "editions/" or "contents/" up to the next slash, so a path
    /// ending in editions/abc/contents/xyz yields EditionToken "abc" and Token "xyz". Every other
    /// field keeps its constructor default, so each item built here has Id 0.
    /// </summary>
    public static ContentItem FromItemUrl(string itemUrl)
    {
        //https://api.example/presscache/v1/profiles/12345/editions/
        //lne3ejheuwf8rduaer/contents/adfskfkemiksfdmajfnkvelisvndaniasgn

        var editionMatch = Regex.Match(itemUrl, "editions/([^/]+)");
        // When the pattern is absent the match fails and group 1 has an empty Value rather than
        // null, which the check below turns into an exception.
        var editionToken = editionMatch.Groups[1].Value;

        var contentMatch = Regex.Match(itemUrl, "contents/([^/]+)");
        var contentToken = contentMatch.Groups[1].Value;

        if (string.IsNullOrEmpty(editionToken) || string.IsNullOrEmpty(contentToken))
        {
            throw new Exception("edition or content token is null");
        }

        return new ContentItem(
            token: contentToken,
            editionToken: editionToken
        );
    }

    /// <summary>
    /// Id is the Realm primary key. DoNotNotify here and on the following properties keeps them out
    /// of the woven PropertyChanged notifications.
    /// </summary>
    [PrimaryKey]
    [JsonProperty(PropertyName = "id")]
    [DoNotNotify]
    public long Id { get; set; }

    /// <summary>
    /// The setter is private, yet Json.NET still assigns it because the property carries
    /// JsonProperty; the same holds for the properties below.
    /// </summary>
    [JsonProperty(PropertyName = "profile_id")]
    [DoNotNotify]
    public long ProfileId { get; private set; }

    [JsonProperty(PropertyName = "edition_id")]
    [DoNotNotify]
    public long EditionId { get; private set; }

    [JsonProperty(PropertyName = "page_id")]
    [DoNotNotify]
    public long PageId { get; private set; }

    [JsonProperty(PropertyName = "position")]
    [DoNotNotify]
    public int Position { get; private set; }

    [JsonProperty(PropertyName = "token")]
    [DoNotNotify]
    public string? Token { get; private set; }

    [JsonProperty(PropertyName = "edition_token")]
    [DoNotNotify]
    public string? EditionToken { get; private set; }

    [JsonProperty(PropertyName = "section")]
    [DoNotNotify]
    public string? Section { get; private set; }

    [JsonProperty(PropertyName = "category")]
    [DoNotNotify]
    public string? Category { get; private set; }

    [JsonProperty(PropertyName = "headline")]
    [DoNotNotify]
    public string? Headline { get; private set; }

    [JsonProperty(PropertyName = "subheadline")]
    [DoNotNotify]
    public string? Subheadline { get; private set; }

    [JsonProperty(PropertyName = "lead")]
    [DoNotNotify]
    public string? Lead { get; private set; }

    [JsonProperty(PropertyName = "author")]
    [DoNotNotify]
    public string? Author { get; private set; }

    [JsonProperty(PropertyName = "content")]
    [DoNotNotify]
    public string? Content { get; private set; }

    [JsonProperty(PropertyName = "summary")]
    [DoNotNotify]
    public string? Summary { get; private set; }

    [JsonProperty(PropertyName = "audio")]
    [DoNotNotify]
    public string? AudioUrl { get; private set; }

    [JsonProperty(PropertyName = "image")]
    [DoNotNotify]
    public string? ImageUrl { get; private set; }

    /// <summary>
    /// This property has no JSON name of its own, so during deserialization it is set only through
    /// the Links setter.
    /// </summary>
    [DoNotNotify]
    public string? ContentViewUrl { get; private set; }

    /// <summary>
    /// Ignored keeps this setter-only property out of the Realm schema. When the link object has no
    /// content view link, ContentItemLinks returns "", so ContentViewUrl becomes an empty string; a
    /// null Links value stores null.
    /// </summary>
    [Ignored]
    [JsonProperty(PropertyName = "_links")]
    public ContentItemLinks Links
    {
        set => ContentViewUrl = value?.ContentViewUrl;
    }

    /// <summary>
    /// Realm and Json.NET both construct through this parameterless constructor, and the call new
    /// ContentItem() binds here rather than to the all-optional constructor below.
    /// </summary>
    [Preserve]
    public ContentItem() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DorleVan.Shared.Models.Contents.ContentItem"/> class.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="profileId">Profile identifier.</param>
    /// <param name="editionId">Edition identifier.</param>
    /// <param name="pageId">Page identifier.</param>
    /// <param name="position">Position.</param>
    /// <param name="token">Token.</param>
    /// <param name="editionToken">Edition token.</param>
    /// <param name="section">Section.</param>
    /// <param name="category">Category.</param>
    /// <param name="headline">Headline.</param>
    /// <param name="subheadline">Subheadline.</param>
    /// <param name="lead">Lead.</param>
    /// <param name="author">Author.</param>
    /// <param name="content">Content.</param>
    /// <param name="summary">Summary.</param>
    /// <param name="audioUrl">Audio url.</param>
    /// <param name="contentViewUrl">Content view url.</param>
    /// <param name="imageUrl">Image path.</param>
    public ContentItem(
        long id = 0,
        long profileId = 0,
        long editionId = 0,
        long pageId = 0,
        int position = 0,
        string? token = default,
        string? editionToken = default,
        string? section = default,
        string? category = default,
        string? headline = default,
        string? subheadline = default,
        string? lead = default,
        string? author = default,
        string? content = default,
        string? summary = default,
        string? audioUrl = default,
        string? contentViewUrl = default,
        string? imageUrl = default)
    {

        Id = id;
        ProfileId = profileId;
        EditionId = editionId;
        PageId = pageId;
        Position = position;
        Token = token;
        EditionToken = editionToken;
        Section = section;
        Category = category;
        Headline = headline;
        Subheadline = subheadline;
        Lead = lead;
        Author = author;
        Content = content;
        Summary = summary;
        AudioUrl = audioUrl;
        ContentViewUrl = contentViewUrl;
        ImageUrl = imageUrl;
    }

    /// <summary>
    /// Building through the full constructor gives a new unmanaged instance, detached from any
    /// Realm, that carries every stored value including ContentViewUrl.
    /// </summary>
    public ContentItem CreateCopy()
        => new(
            id: Id,
            profileId: ProfileId,
            editionId: EditionId,
            pageId: PageId,
            position: Position,
            token: Token,
            editionToken: EditionToken,
            section: Section,
            category: Category,
            headline: Headline,
            subheadline: Subheadline,
            lead: Lead,
            author: Author,
            content: Content,
            summary: Summary,
            audioUrl: AudioUrl,
            contentViewUrl: ContentViewUrl,
            imageUrl: ImageUrl);

    /// <summary>
    /// Hashes a tuple of the stored values without EditionId, which Equals does compare; items that
    /// are equal still get equal hashes.
    /// </summary>
    public override int GetHashCode() => (Id, ProfileId, PageId, Position, Token, EditionToken, Section,
            Category, Headline, Subheadline, Lead, Author, Content, Summary, AudioUrl, ContentViewUrl,
            ImageUrl).GetHashCode();

    /// <summary>
    /// The as-cast yields null for null or any other type, so those compare unequal; the tuple
    /// compares strings by content, ordinal and case-sensitive.
    /// </summary>
    public override bool Equals(object? obj)
        => ((obj as ContentItem) is { } target) &&
           ((Id, ProfileId, EditionId, PageId, Position, Token, EditionToken, Section, Category,
            Headline, Subheadline, Lead, Author, Content, Summary, AudioUrl, ContentViewUrl, ImageUrl)
           .Equals((target.Id, target.ProfileId, target.EditionId, target.PageId, target.Position, target.Token,
           target.EditionToken, target.Section, target.Category, target.Headline, target.Subheadline, target.Lead,
           target.Author, target.Content, target.Summary, target.AudioUrl, target.ContentViewUrl, target.ImageUrl)));

    public override string ToString() => $"[{nameof(ContentItem)}: {nameof(Id)}={Id}, {nameof(EditionId)}={EditionId}, {nameof(Headline)}={Headline}, {nameof(Section)}={Section}]";

    /// <summary>
    /// Attributed properties are written under their JSON names and ContentViewUrl under its own
    /// property name; Links has no getter, so it is never written.
    /// </summary>
    public string ToJson() => JsonConvert.SerializeObject(this);

    /// <summary>
    /// Returns null when the JSON text is the literal null.
    /// </summary>
    public static ContentItem? FromJson(string json) => JsonConvert.DeserializeObject<ContentItem>(json);
}

/*
 * Stores the contents listing of one edition in Realm, keyed by its edition token, with the items
 * reached through the embedded list. Json.NET fills the scalar fields and the embedded object
 * directly. The write-only Links property spreads the "_links" object over three persisted URL
 * strings. IsContentItemUrl turns the stored template URL into a regular expression and tests
 * whether a URL points at one item.
 */
using PropertyChanged;
using Realms;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace DorleVan.Shared.Models.Contents;

[Preserve(AllMembers = true)]
public sealed class ContentsContainer : RealmObject, ICanBeCopied<ContentsContainer>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DorleVan.Shared.Models.Contents.ContentsContainer"/> class.
    /// </summary>
    [Preserve]
    public ContentsContainer() { }

    public override int GetHashCode()
        => (ProfileId, EditionId, EditionToken, SelfUrl, FeedUrl, TemplateUrl, ContentItems).GetHashCode();

    public override bool Equals(object? obj)
        => ((obj as ContentsContainer) is { } target) &&
           ((ProfileId, EditionId, EditionToken, SelfUrl, FeedUrl, TemplateUrl, ContentItems)
           .Equals((target.ProfileId, target.EditionId, target.EditionToken, target.SelfUrl, target.FeedUrl, target.TemplateUrl, target.ContentItems)));

    public override string ToString() => $"[{nameof(ContentsContainer)}: {nameof(ProfileId)}={ProfileId}, {nameof(EditionId)}={EditionId}, {nameof(EditionToken)}={EditionToken}]";

    /// <summary>
    /// ContentItems is derived from Embedded, so copying Embedded carries the item list over to the
    /// copy.
    /// </summary>
    public ContentsContainer CreateCopy()
        => new()
        {
            ProfileId = ProfileId,
            EditionId = EditionId,
            EditionToken = EditionToken,
            Embedded = Embedded?.CreateCopy(),
            SelfUrl = SelfUrl,
            FeedUrl = FeedUrl,
            TemplateUrl = TemplateUrl,
        };

    [JsonProperty(PropertyName = "profile_id")]
    [DoNotNotify]
    public long ProfileId { get; private set; }

    [JsonProperty(PropertyName = "edition_id")]
    [DoNotNotify]
    public long EditionId { get; private set; }

    [PrimaryKey]
    [JsonProperty(PropertyName = "edition_token")]
    [DoNotNotify]
    public string? EditionToken { get; private set; }

    [JsonProperty(PropertyName = "_embedded")]
    [DoNotNotify]
    ContentsEmbedded? Embedded { get; set; }

    public IList<ContentItem>? ContentItems => Embedded?.ContentItems;

    [DoNotNotify]
    public string? SelfUrl { get; set; } = null;

    [DoNotNotify]
    public string? FeedUrl { get; set; } = null;

    [DoNotNotify]
    public string? TemplateUrl { get; set; } = null;

    /// <summary>
    /// Ignored keeps this setter out of the Realm schema; a null value clears all three URLs at
    /// once.
    /// </summary>
    [Ignored]
    [JsonProperty(PropertyName = "_links")]
    public ContentsLinks Links
    {
        set
        {
            SelfUrl = value?.SelfUrl;
            FeedUrl = value?.FeedUrl;
            TemplateUrl = value?.TemplateUrl;
        }
    }

    /// <summary>
    /// For example, a template a/contents/%TOKEN% becomes the pattern a/contents/(.+). Other
    /// characters such as dots stay unescaped and act as regex syntax. IsMatch is not anchored, so
    /// the pattern can also match inside a longer url.
    /// </summary>
    public bool IsContentItemUrl(string url)
    {
        // If TemplateUrl is null the pattern is null, and no url matches.
        var templateToRegexRand = HttpUtility.UrlDecode(TemplateUrl)?.Replace("%TOKEN%", "(.+)");
        return templateToRegexRand != null && Regex.IsMatch(url, templateToRegexRand);
    }
}

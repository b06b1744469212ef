/*
 * Represents one page of an articles listing, deserialized from HAL-style JSON and stored in Realm
 * under a string key. JSON writes into two private write-only properties: Embedded appends the
 * page's articles to the Realm-managed Articles list, and Links pulls out the next-page URL.
 * CreateCopy rebuilds the page through the constructor, which routes the article list through that
 * same Embedded setter.
 */
using DynamicData;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Articles;

[Preserve(allMembers: true), SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
public sealed class ArticlesPage : RealmObject, ICanBeCopied<ArticlesPage>
{
    public ArticlesPage()
    {
    }

    public ArticlesPage(
        string id,
        long profileId = default,
        ArticlesPageEmbedded embedded = default,
        int currentPageNumber = 1,
        int totalPagesCount = 1,
        string nextUrl = default)
    {
        Id = id;
        ProfileId = profileId;
        Embedded = embedded;
        CurrentPageNumber = currentPageNumber;
        TotalPagesCount = totalPagesCount;
        NextUrl = nextUrl;
    }

    public ArticlesPage CreateCopy()
    {
        return new ArticlesPage(
            Id,
            ProfileId,
            new ArticlesPageEmbedded(Articles?.ToCopiedList()),
            CurrentPageNumber,
            TotalPagesCount,
            NextUrl);
    }

    /// <summary>
    /// Id has no JsonProperty, so a deserialized page gets its key from the caller rather than from
    /// the JSON.
    /// </summary>
    [PrimaryKey]
    [DoNotNotify]
    public string Id { get; set; }

    [DoNotNotify]
    [JsonProperty("profile_id")]
    public long ProfileId { get; private set; }
    
    [Ignored, JsonProperty("_embedded")]
    private ArticlesPageEmbedded Embedded
    {
        // Appends rather than replaces, so setting it twice adds both article lists to Articles.
        set => Articles.AddRange(value?.Articles);
    }
    
    [DoNotNotify]
    [JsonProperty("current_page")]
    public int CurrentPageNumber { get; private set; }

    [Ignored, JsonProperty("_links")]
    private ArticlesPageLinks Links
    {
        // NextUrl becomes null when there is no _links object or no next link.
        set => NextUrl = value?.NextUrl;
    }
    
    [DoNotNotify]
    [JsonProperty("total_pages")]
    public int TotalPagesCount { get; private set; }
    
    [DoNotNotify]
    // url to load the next page of articles
    public string NextUrl { get; private set; }
    
    /// <summary>
    /// Get-only and not Ignored, so Realm treats it as a stored to-many relation.
    /// </summary>
    public IList<Article> Articles { get; }

    public override string ToString()
    {
        return
            $"[{nameof(ArticlesPage)}: {nameof(Id)}={Id}, {nameof(CurrentPageNumber)}={CurrentPageNumber}, {nameof(TotalPagesCount)}={TotalPagesCount}, {nameof(NextUrl)}={NextUrl}, ArticlesCount={Articles.Count}]";
    }
}

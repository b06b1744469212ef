/*
 * Defines an article record that is filled from JSON, stored through Realm and compared by value.
 * Json.NET writes the private setters named by JsonProperty, while from JSON the four URL
 * properties are filled only through the write-only Links property, which flattens the HAL links
 * object. SearchResults is Ignored by Realm, so it lives only in memory. CreateCopy goes through
 * the full constructor to build a new, unmanaged instance with its own search-result list, and
 * Equals and GetHashCode cover the same scalar fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Search;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Articles;

[Preserve(allMembers: true), SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
public sealed class Article : RealmObject, IRepositoryItem<long>, ICanBeCopied<Article>
{
    public Article()
    {
    }
    
    /// <summary>
    /// Sets only SearchResults and stores the given list as is, unlike the full constructor, which
    /// replaces null with an empty list.
    /// </summary>
    public Article(IList<SearchResult> searchResults)
    {
        SearchResults = searchResults;
    }

    /// <summary>
    /// Every parameter is optional, and CreateCopy fills them all positionally, so the parameter
    /// order must stay in step with that call.
    /// </summary>
    public Article(
        long id = default,
        long profileId = default,
        long viewCount = default,
        string token = default,
        string title = default,
        string previewText = default,
        string iapProductId = default,
        string language = default,
        string selfUrl = default,
        string imageUrl = default,
        string thumbnailImageUrl = default,
        string contentUrl = default,
        bool isPurchaseRequired = default,
        bool isSubscriptionRequired = default,
        DateTimeOffset publishedAt = default,
        IList<SearchResult> searchResults = default)
        {
            Id = id;
            ProfileId = profileId;
            ViewCount = viewCount;
            Token = token;
            Title = title;
            PreviewText = previewText;
            IapProductId = iapProductId;
            Language = language;
            SelfUrl = selfUrl;
            ImageUrl = imageUrl;
            ThumbnailImageUrl = thumbnailImageUrl;
            ContentUrl = contentUrl;
            IsPurchaseRequired = isPurchaseRequired;
            IsSubscriptionRequired = isSubscriptionRequired;
            PublishedAt = publishedAt;
            // A null list becomes an empty one, so SearchResults is non-null after this
            // constructor; this matters because the List copy in CreateCopy throws
            // ArgumentNullException on a null source.
            SearchResults = searchResults ?? new List<SearchResult>();
        }

    /// <summary>
    /// Passes every scalar field to the full constructor and wraps SearchResults in a new list, so
    /// adding or removing results on the copy leaves this instance's list untouched; the
    /// SearchResult items themselves are shared references.
    /// </summary>
    public Article CreateCopy()
    {
        return new Article(
            Id,
            ProfileId,
            ViewCount,
            Token,
            Title,
            PreviewText,
            IapProductId,
            Language,
            SelfUrl,
            ImageUrl,
            ThumbnailImageUrl,
            ContentUrl,
            IsPurchaseRequired,
            IsSubscriptionRequired,
            PublishedAt,
            new List<SearchResult>(SearchResults));
    }

    /// <summary>
    /// DoNotNotify, here and on the other stored properties, stops the PropertyChanged weaver from
    /// raising change events for them.
    /// </summary>
    [PrimaryKey]
    [DoNotNotify]
    [JsonProperty("id")]
    public long Id { get; set; }

    [DoNotNotify]
    [JsonProperty("profile_id")]
    public long ProfileId { get; set; }

    /// <summary>
    /// Ignored by Realm, so it is not stored; the initializer gives every instance built by the
    /// parameterless constructor an empty list.
    /// </summary>
    [Ignored, JsonProperty("search_results")]
    public IList<SearchResult> SearchResults { get; } = new List<SearchResult>();

    [DoNotNotify]
    [JsonProperty("token")]
    public string Token { get; private set; }
    
    [DoNotNotify]
    [JsonProperty("title")]
    public string Title { get; private set; }

    [DoNotNotify]
    [JsonProperty("preview")]
    public string PreviewText { get; private set; }

    [DoNotNotify]
    [JsonProperty("google_product_identifier")]
    public string IapProductId { get; private set; }

    [DoNotNotify]
    [JsonProperty("language")]
    public string Language { get; private set; }

    /// <summary>
    /// SelfUrl, ImageUrl, ThumbnailImageUrl and ContentUrl carry no JsonProperty; from JSON they
    /// are set only by the Links setter below.
    /// </summary>
    [DoNotNotify]
    public string SelfUrl { get; private set; }

    [DoNotNotify]
    public string ImageUrl { get; private set; }

    [DoNotNotify]
    public string ThumbnailImageUrl { get; private set; }

    [DoNotNotify]
    public string ContentUrl { get; private set; }

    [DoNotNotify]
    [JsonProperty("purchase_required")]
    public bool IsPurchaseRequired { get; private set; }

    [DoNotNotify]
    [JsonProperty("subscription_required")]
    public bool IsSubscriptionRequired { get; private set; }

    [DoNotNotify]
    [JsonProperty("published_at")]
    public DateTimeOffset PublishedAt { get; private set; }
    
    [DoNotNotify]
    [JsonProperty("views")]
    public long ViewCount { get; private set; }

    /// <summary>
    /// Any object that is not an Article, including null, is unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is Article lhr && Equals(lhr);
    }

    /// <summary>
    /// Compares the 15 scalar fields as one tuple, element by element with ==: strings by value,
    /// and PublishedAt by instant, so the same moment written with different offsets counts as
    /// equal. SearchResults is then checked through SequenceEqualSafe.
    /// </summary>
    private bool Equals(Article other)
    {
        return (
            Id,
            ProfileId,
            ViewCount,
            Token,
            Title,
            PreviewText,
            IapProductId,
            Language,
            SelfUrl,
            ImageUrl,
            ThumbnailImageUrl,
            ContentUrl,
            IsPurchaseRequired,
            IsSubscriptionRequired,
            PublishedAt) == (
            other.Id,
            other.ProfileId,
            other.ViewCount,
            other.Token,
            other.Title,
            other.PreviewText,
            other.IapProductId,
            other.Language,
            other.SelfUrl,
            other.ImageUrl,
            other.ThumbnailImageUrl,
            other.ContentUrl,
            other.IsPurchaseRequired,
            other.IsSubscriptionRequired,
            other.PublishedAt) &&
               SearchResults.SequenceEqualSafe(other.SearchResults);
    }

    /// <summary>
    /// Hashes the same 15 fields that Equals compares but leaves out SearchResults; equal articles
    /// still get equal hashes, and articles differing only in search results simply collide.
    /// </summary>
    public override int GetHashCode()
    {
        return (
            Id,
            ProfileId,
            ViewCount,
            Token,
            Title,
            PreviewText,
            IapProductId,
            Language,
            SelfUrl,
            ImageUrl,
            ThumbnailImageUrl,
            ContentUrl,
            IsPurchaseRequired,
            IsSubscriptionRequired,
            PublishedAt).GetHashCode();
    }

    public override string ToString()
    {
        return $"[{nameof(Article)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}]";
    }

    /// <summary>
    /// Formats the stored date as is, without converting to local time, as two-digit day, two-digit
    /// month and four-digit year separated by dots, so day 5 of month 3 renders as 05.03. followed
    /// by the year.
    /// </summary>
    public string PublishedAtAsString => PublishedAt.ToString("dd.MM.yyyy");

    /// <summary>
    /// Write-only target for the JSON "_links" object and Ignored by Realm. A null value sets all
    /// four URLs to null, whereas a present object with a missing link sets that URL to an empty
    /// string, because ArticleLinks falls back to "".
    /// </summary>
    [Ignored, JsonProperty("_links")]
    public ArticleLinks Links
    {
        set
        {
            SelfUrl = value?.Self;
            ImageUrl = value?.Image;
            ThumbnailImageUrl = value?.ThumbnailImage;
            ContentUrl = value?.Content;
        }
    }
}

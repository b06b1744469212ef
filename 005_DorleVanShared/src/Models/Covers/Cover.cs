/*
 * Defines a cover record that Realm stores and Newtonsoft.Json fills from API JSON. The "_links"
 * object is read into CoverLinks, and the write-only Links setter copies its hrefs into the five
 * flat URL properties that Realm keeps. SearchResults is held only in memory, and LastOpenedDate
 * is kept out of JSON. CreateCopy builds new lists, and equality compares every field plus both
 * lists, with a variant that skips LastOpenedDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Search;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Covers {
    /// <summary>
    /// Realm persists every property here except those marked Ignored. Properties without
    /// JsonProperty, the URLs among them, are serialized under their own C# names.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Cover : RealmObject, IRepositoryItem<long>, ICanBeCopied<Cover> {

        [JsonProperty("search_results")]
        [Ignored]
        public IList<SearchResult> SearchResults { get; } = new List<SearchResult>();

        /// <summary>
        /// A call to new Cover() with no arguments binds here rather than to the all-optional
        /// constructor, because C# prefers the overload that needs no default arguments, so
        /// CategoryIds keeps its initializer.
        /// </summary>
        [Preserve]
        public Cover() {
        }

        /// <summary>
        /// Sets only the search results; every other property keeps its default.
        /// </summary>
        public Cover(IList<SearchResult> searchResults) {
            SearchResults = searchResults;
        }
        
        /// <summary>
        /// Every parameter is optional, and a null list is replaced with an empty one, so
        /// CreateCopy and EqualsIgnoringLastOpenedDate get non-null lists from instances built
        /// here.
        /// </summary>
        public Cover(
            long id = default,
            long profileId = default,
            string? token = null,
            string? title = null,
            string? iapProductId = null,
            string? language = null,
            string? info = null,
            string? imageUrl = null,
            string? imageUncutUrl = null,
            string? editionAuthorizeUrl = null,
            string? pdfUrl = null,
            string? contentsUrl = null,
            bool isSinglePurchaseRequired = default,
            bool isLandscapeSinglePage = default,
            bool isContentFeedEnabled = default,
            DateTimeOffset publishedAt = default,
            DateTimeOffset lastOpenedDate = default,
            IList<long>? categoryIds = null,
            IList<SearchResult>? searchResults = null) {
            Id = id;
            ProfileId = profileId;
            Token = token;
            Title = title;
            IapProductId = iapProductId;
            Language = language;
            Info = info;
            ImageUrl = imageUrl;
            ImageUncutUrl = imageUncutUrl;
            EditionAuthorizeUrl = editionAuthorizeUrl;
            PdfUrl = pdfUrl;
            ContentsUrl = contentsUrl;
            IsSinglePurchaseRequired = isSinglePurchaseRequired;
            IsLandscapeSinglePage = isLandscapeSinglePage;
            IsContentFeedEnabled = isContentFeedEnabled;
            PublishedAt = publishedAt;
            LastOpenedDate = lastOpenedDate;
            CategoryIds = categoryIds ?? new List<long>();
            SearchResults = searchResults ?? new List<SearchResult>();
        }

        /// <summary>
        /// Both lists are rebuilt, so adding to or removing from the copy's lists leaves this
        /// instance unchanged, but the search result items are not cloned here.
        /// </summary>
        public Cover CreateCopy() {
            return new Cover(Id, ProfileId, Token, Title, IapProductId, Language, Info, ImageUrl, ImageUncutUrl, EditionAuthorizeUrl, PdfUrl, ContentsUrl, IsSinglePurchaseRequired,
                IsLandscapeSinglePage, IsContentFeedEnabled, PublishedAt, LastOpenedDate, new List<long>(CategoryIds), new List<SearchResult>(SearchResults));
        }

        /// <summary>
        /// The two lists go into the tuple by their element counts, so equal covers holding separate
        /// but equal lists hash the same. LastOpenedDate is hashed, matching Equals.
        /// </summary>
        public override int GetHashCode() {
            return (Id, ProfileId, Token, Title, IapProductId, Language, Info, ImageUrl, ImageUncutUrl, EditionAuthorizeUrl, PdfUrl, ContentsUrl, IsSinglePurchaseRequired,
                IsLandscapeSinglePage, IsContentFeedEnabled, PublishedAt, LastOpenedDate, CategoryIds?.Count ?? 0, SearchResults?.Count ?? 0).GetHashCode();
        }

        /// <summary>
        /// LastOpenedDate is compared as DateTimeOffset, which checks the UTC instant, so two dates
        /// with different offsets but the same moment count as equal.
        /// </summary>
        public override bool Equals(object? obj) {
            return obj is Cover other && EqualsIgnoringLastOpenedDate(other) && Equals(LastOpenedDate, other.LastOpenedDate);
        }

        /// <summary>
        /// Lets a caller check whether the server-side content changed while ignoring when the
        /// cover was last opened locally. Both lists are compared through SequenceEqualSafe, so
        /// order matters as well as contents.
        /// </summary>
        public bool EqualsIgnoringLastOpenedDate(Cover other) {
            return (Id, ProfileId, Token, Title, IapProductId, Language, Info, ImageUrl, ImageUncutUrl, EditionAuthorizeUrl, PdfUrl, ContentsUrl, IsSinglePurchaseRequired,
                IsLandscapeSinglePage, IsContentFeedEnabled, PublishedAt)
                    .Equals((other.Id, other.ProfileId, other.Token, other.Title, other.IapProductId, other.Language, other.Info, other.ImageUrl, other.ImageUncutUrl,
                        other.EditionAuthorizeUrl, other.PdfUrl, other.ContentsUrl, other.IsSinglePurchaseRequired, other.IsLandscapeSinglePage,
                        other.IsContentFeedEnabled, other.PublishedAt)) && CategoryIds.SequenceEqualSafe(other.CategoryIds) && SearchResults.SequenceEqualSafe(other.SearchResults);
        }

        public override string ToString() {
            return $"[Cover: Id={Id}, Title={Title}, CategoryIds={string.Join(",", CategoryIds)}";
        }

        /// <summary>
        /// Links has no getter, so the URLs are written under their property names rather than
        /// "_links", and LastOpenedDate is left out. FromJson on this output therefore drops the
        /// last-opened date.
        /// </summary>
        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Cover? FromJson(string json) {
            return JsonConvert.DeserializeObject<Cover>(json);
        }

        /// <summary>
        /// Realm primary key, so storing a second cover with the same Id targets the same record.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        [DoNotNotify]
        [Preserve]
        public long Id { get; set; }

        [JsonProperty("profile_id")]
        [DoNotNotify]
        [Preserve]
        public long ProfileId { get; set; }

        [JsonProperty("token")]
        [DoNotNotify]
        [Preserve]
        public string? Token { get; set; }

        [JsonProperty("title")]
        [DoNotNotify]
        [Preserve]
        public string? Title { get; set; }

        /// <summary>
        /// Read from the "google_product_id" key even though the property has a store-neutral name.
        /// </summary>
        [JsonProperty("google_product_id")]
        [DoNotNotify]
        [Preserve]
        public string? IapProductId { get; set; }

        [JsonProperty("language")]
        [DoNotNotify]
        [Preserve]
        public string? Language { get; set; }
        
        /// <summary>
        /// The API's "preview" key fills this text; HasInfo tests it.
        /// </summary>
        [JsonProperty("preview")]
        [DoNotNotify]
        [Preserve]
        public string? Info { get; set; }

        [DoNotNotify]
        [Preserve]
        public string? ImageUrl { get; set; }

        [DoNotNotify]
        [Preserve]
        public string? ImageUncutUrl { get; set; }

        [DoNotNotify]
        [Preserve]
        public string? EditionAuthorizeUrl { get; set; }

        [DoNotNotify]
        [Preserve]
        public string? PdfUrl { get; set; }
        
        [DoNotNotify]
        [Preserve]
        public string? ContentsUrl { get; set; }
        
        [JsonProperty("single_purchase_required")]
        [DoNotNotify]
        [Preserve]
        public bool IsSinglePurchaseRequired { get; set; }

        [JsonProperty("landscape_single_page")]
        [DoNotNotify]
        [Preserve]
        public bool IsLandscapeSinglePage { get; set; }

        [JsonProperty("content_feed_enabled")]
        [DoNotNotify]
        [Preserve]
        public bool IsContentFeedEnabled { get; set; }

        [JsonProperty("published_at")]
        [DoNotNotify]
        [Preserve]
        public DateTimeOffset PublishedAt { get; set; }

        /// <summary>
        /// Formats the date as two-digit day, two-digit month and four-digit year, using the offset
        /// stored in PublishedAt rather than converting to UTC.
        /// </summary>
        public string PublishedAtAsString => PublishedAt.ToString("dd.MM.yyyy");

        /// <summary>
        /// Kept only locally; JSON never reads or writes it.
        /// </summary>
        [JsonIgnore]
        [DoNotNotify]
        [Preserve]
        public DateTimeOffset LastOpenedDate { get; set; }

        [JsonProperty("category_ids")]
        [Preserve]
        public IList<long> CategoryIds { get; } = null!;
        
        /// <summary>
        /// Write-only, so it only moves data inward during deserialization. A non-null value with a
        /// missing link sets that URL to "" (CoverLinks' fallback), while a null value sets all
        /// five URLs to null. The self link is not copied.
        /// </summary>
        [Ignored]
        [JsonProperty("_links")]
        public CoverLinks Links {
            set {
                ImageUrl = value?.ImageUrl;
                ImageUncutUrl = value?.ImageUncutUrl;
                EditionAuthorizeUrl = value?.EditionAuthorizeUrl;
                PdfUrl = value?.PdfUrl;
                ContentsUrl = value?.ContentsUrl;
            }
        }

        [Ignored]
        public bool HasInfo => !string.IsNullOrWhiteSpace(Info);
    }

    /// <summary>
    /// Holds the HAL links object; Newtonsoft.Json fills the private fields through their
    /// JsonProperty attributes.
    /// </summary>
    public class CoverLinks {
        [JsonProperty("cover")]
        private JsonHalLink? _imageLink;
        
        [JsonProperty("cover_uncut")]
        private JsonHalLink? _imageUncutLink;
        
        [JsonProperty("self")]
        private JsonHalLink? _selfLink;

        [JsonProperty("database_url")]
        private JsonHalLink? _editionAuthorizeLink;
        
        [JsonProperty("contents_url")]
        private JsonHalLink? _contentsLink;
        
        [JsonProperty("pdf_url")]
        private JsonHalLink? _pdfLink;

        /// <summary>
        /// Each getter returns "" when its link or href is absent, so callers never get null from
        /// this class.
        /// </summary>
        public string ImageUrl => _imageLink?.Href ?? "";

        public string ImageUncutUrl => _imageUncutLink?.Href ?? "";
        
        public string SelfUrl => _selfLink?.Href ?? "";

        public string EditionAuthorizeUrl => _editionAuthorizeLink?.Href ?? "";

        public string ContentsUrl => _contentsLink?.Href ?? "";

        public string PdfUrl => _pdfLink?.Href ?? "";
    }
}

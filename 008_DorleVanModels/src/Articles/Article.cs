/*
 * Represents one article record that can live either as a plain in-memory object or as a
 * Realm-managed object, and is filled from JSON whose keys are mapped with JsonProperty
 * attributes. Every persisted property reads and writes its private backing field while unmanaged,
 * raising a property-changed notification, and goes through Realm's GetValue and SetValue once
 * managed. The four URL properties are not read from JSON directly; the write-only Links property
 * copies them out of the "_links" object. Search results are kept only in memory, and CreateCopy
 * together with the value-based Equals lets callers take detached copies and compare them field by
 * field.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Models.Search;
using Realms;

namespace DorleVan.Models.Articles
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps every member from being stripped by the linker, so
    /// constructors and private setters reached only through reflection stay available.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class Article : RealmObject, IRepositoryItem<long>, ICanBeCopied<Article>
    {
        /// <summary>
        /// Ignored keeps the search results out of the Realm schema, so they are never stored or
        /// loaded by Realm; with no setter, the list can only be replaced in a constructor and is
        /// otherwise changed in place.
        /// </summary>
        [Ignored]
        [JsonProperty("search_results")]
        public IList<SearchResult> SearchResults { get; } = new List<SearchResult>();

        /// <summary>
        /// Parameterless constructor kept by Preserve for reflection-based creation; every value
        /// stays at its default and SearchResults stays the new empty list from the initializer.
        /// </summary>
        [Preserve] public Article()
        {
        }

        /// <summary>
        /// A call with just a list binds here rather than to the all-optional constructor, because
        /// overload resolution prefers the candidate needing no default arguments; the given list
        /// is stored itself, not copied, and a null argument is not replaced with an empty list.
        /// </summary>
        public Article(IList<SearchResult> searchResults)
        {
            SearchResults = searchResults;
        }

        /// <summary>
        /// Every parameter is optional, so callers name only the values they need; since most
        /// setters are private, this constructor and JSON deserialization are how an unmanaged
        /// article gets its values.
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
            // Assignments go through the property setters, so on this new unmanaged object each
            // one writes its backing field and raises a change notification.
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
            // A null or omitted list becomes a new empty list, so SearchResults is non-null after
            // this constructor.
            SearchResults = searchResults ?? new List<SearchResult>();
        }

        /// <summary>
        /// Builds a new unmanaged Article from the current values, reading through the getters so a
        /// managed source yields its stored values; the search results go into a new list holding
        /// the same SearchResult instances, so adding to or removing from one list leaves the other
        /// alone, while changes to a shared item show in both.
        /// </summary>
        public Article CreateCopy()
        {
            return new Article(
                id: Id,
                profileId: ProfileId,
                viewCount: ViewCount,
                token: Token,
                title: Title,
                previewText: PreviewText,
                iapProductId: IapProductId,
                language: Language,
                selfUrl: SelfUrl,
                imageUrl: ImageUrl,
                thumbnailImageUrl: ThumbnailImageUrl,
                contentUrl: ContentUrl,
                isPurchaseRequired: IsPurchaseRequired,
                isSubscriptionRequired: IsSubscriptionRequired,
                publishedAt: PublishedAt,
                searchResults: new List<SearchResult>(SearchResults)
            );
        }

        #region Generated Object Members

        /// <summary>
        /// The pattern match rejects null and any other type before any field is compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Article article && Equals(article);
        }
        
        /// <summary>
        /// Compares the fifteen scalar values as one value tuple, each element with its default
        /// equality, so strings compare by content and PublishedAt by DateTimeOffset equality,
        /// which compares the instant and ignores the offset; only when all fifteen match does the
        /// short-circuit reach the in-order comparison of the search results through
        /// SequenceEqualSafe.
        /// </summary>
        private bool Equals(Article other)
        {
            var result =
                (Id, ProfileId, ViewCount, Token, Title, PreviewText, IapProductId,
                    Language, SelfUrl, ImageUrl, ThumbnailImageUrl, ContentUrl,
                    IsPurchaseRequired, IsSubscriptionRequired, PublishedAt).Equals((other.Id, other.ProfileId,
                    other.ViewCount, other.Token, other.Title,
                    other.PreviewText, other.IapProductId,
                    other.Language, other.SelfUrl, other.ImageUrl,
                    other.ThumbnailImageUrl, other.ContentUrl,
                    other.IsPurchaseRequired, other.IsSubscriptionRequired, other.PublishedAt)) &&
                SearchResults.SequenceEqualSafe(other.SearchResults);

            return result;
        }

        /// <summary>
        /// Hashes the same fifteen values together with the SearchResults list in one tuple.
        /// </summary>
        public override int GetHashCode()
        {
            return (Id, ProfileId, ViewCount, Token, Title, PreviewText, IapProductId,
                Language, SelfUrl, ImageUrl, ThumbnailImageUrl, ContentUrl,
                IsPurchaseRequired, IsSubscriptionRequired, PublishedAt, SearchResults).GetHashCode();
        }

        /// <summary>
        /// Shows only Id and Title; an article with Id 7 and Title News prints as [Article: Id=7,
        /// Title=News].
        /// </summary>
        public override string ToString()
        {
            return $"[{nameof (Article)}: {nameof (Id)}={Id}, {nameof (Title)}={Title}]";
        }

        #endregion

        #region Backing Fields

        /// <summary>
        /// These fields hold the values only while the object is unmanaged; once managed, the
        /// properties read and write the Realm instead and the fields are not consulted.
        /// </summary>
        private long _Id;

        private long _ProfileId;

        private string _Token;

        private string _Title;

        private string _PreviewText;

        private string _IapProductId;

        private string _Language;
        private string _SelfUrl;
        private string _ImageUrl;
        private string _ThumbnailImageUrl;
        private string _ContentUrl;
        private bool _IsPurchaseRequired;
        private bool _IsSubscriptionRequired;
        private DateTimeOffset _PublishedAt;
        private long _ViewCount;

        #endregion

        #region Properties

        /// <summary>
        /// Primary key of the Realm table and, unlike most properties here, publicly settable; a
        /// managed object writes it through SetValueUnique rather than SetValue.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        public long Id
        {
            // The cast matches the stored type; every persisted getter below follows this same
            // managed-or-field choice.
            get => IsManaged ? (long) GetValue(nameof (Id)) : _Id;
            set
            {
                if (IsManaged)
                    SetValueUnique(nameof (Id), value);
                else
                {
                    _Id = value;
                    RaisePropertyChanged(nameof (Id));
                }
            }
        }

        /// <summary>
        /// Publicly settable like Id; the remaining persisted properties have private setters.
        /// </summary>
        [JsonProperty("profile_id")]
        public long ProfileId
        {
            get => IsManaged ? (long) GetValue(nameof (ProfileId)) : _ProfileId;
            set
            {
                if (IsManaged)
                    SetValue(nameof (ProfileId), value);
                else
                {
                    _ProfileId = value;
                    RaisePropertyChanged(nameof (ProfileId));
                }
            }
        }

        [JsonProperty("token")]
        public string Token
        {
            get => IsManaged ? (string) GetValue(nameof (Token)) : _Token;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (Token), value);
                else
                {
                    _Token = value;
                    RaisePropertyChanged(nameof (Token));
                }
            }
        }

        [JsonProperty("title")]
        public string Title
        {
            get => IsManaged ? (string) GetValue(nameof (Title)) : _Title;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (Title), value);
                else
                {
                    _Title = value;
                    RaisePropertyChanged(nameof (Title));
                }
            }
        }

        [JsonProperty("preview")]
        public string PreviewText
        {
            get => IsManaged ? (string) GetValue(nameof (PreviewText)) : _PreviewText;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (PreviewText), value);
                else
                {
                    _PreviewText = value;
                    RaisePropertyChanged(nameof (PreviewText));
                }
            }
        }

        /// <summary>
        /// Read from the JSON key google_product_identifier rather than a key matching the property
        /// name.
        /// </summary>
        [JsonProperty("google_product_identifier")]
        public string IapProductId
        {
            get => IsManaged ? (string) GetValue(nameof (IapProductId)) : _IapProductId;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (IapProductId), value);
                else
                {
                    _IapProductId = value;
                    RaisePropertyChanged(nameof (IapProductId));
                }
            }
        }

        [JsonProperty("language")]
        public string Language
        {
            get => IsManaged ? (string) GetValue(nameof (Language)) : _Language;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (Language), value);
                else
                {
                    _Language = value;
                    RaisePropertyChanged(nameof (Language));
                }
            }
        }

        /// <summary>
        /// Has no JsonProperty: this and the next three URL properties are filled by the Links
        /// setter, the constructors or CreateCopy.
        /// </summary>
        public string SelfUrl
        {
            get => IsManaged ? (string) GetValue(nameof (SelfUrl)) : _SelfUrl;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (SelfUrl), value);
                else
                {
                    _SelfUrl = value;
                    RaisePropertyChanged(nameof (SelfUrl));
                }
            }
        }

        public string ImageUrl
        {
            get => IsManaged ? (string) GetValue(nameof (ImageUrl)) : _ImageUrl;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (ImageUrl), value);
                else
                {
                    _ImageUrl = value;
                    RaisePropertyChanged(nameof (ImageUrl));
                }
            }
        }

        public string ThumbnailImageUrl
        {
            get => IsManaged ? (string) GetValue(nameof (ThumbnailImageUrl)) : _ThumbnailImageUrl;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (ThumbnailImageUrl), value);
                else
                {
                    _ThumbnailImageUrl = value;
                    RaisePropertyChanged(nameof (ThumbnailImageUrl));
                }
            }
        }

        public string ContentUrl
        {
            get => IsManaged ? (string) GetValue(nameof (ContentUrl)) : _ContentUrl;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (ContentUrl), value);
                else
                {
                    _ContentUrl = value;
                    RaisePropertyChanged(nameof (ContentUrl));
                }
            }
        }

        [JsonProperty("purchase_required")]
        public bool IsPurchaseRequired
        {
            get => IsManaged ? (bool) GetValue(nameof (IsPurchaseRequired)) : _IsPurchaseRequired;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (IsPurchaseRequired), value);
                else
                {
                    _IsPurchaseRequired = value;
                    RaisePropertyChanged(nameof (IsPurchaseRequired));
                }
            }
        }

        [JsonProperty("subscription_required")]
        public bool IsSubscriptionRequired
        {
            get => IsManaged ? (bool) GetValue(nameof (IsSubscriptionRequired)) : _IsSubscriptionRequired;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (IsSubscriptionRequired), value);
                else
                {
                    _IsSubscriptionRequired = value;
                    RaisePropertyChanged(nameof (IsSubscriptionRequired));
                }
            }
        }

        [JsonProperty("published_at")]
        public DateTimeOffset PublishedAt
        {
            get => IsManaged ? (DateTimeOffset) GetValue(nameof (PublishedAt)) : _PublishedAt;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (PublishedAt), value);
                else
                {
                    _PublishedAt = value;
                    RaisePropertyChanged(nameof (PublishedAt));
                }
            }
        }

        /// <summary>
        /// Read from the JSON key views.
        /// </summary>
        [JsonProperty("views")]
        public long ViewCount
        {
            get => IsManaged ? (long) GetValue(nameof (ViewCount)) : _ViewCount;
            private set
            {
                if (IsManaged)
                    SetValue(nameof (ViewCount), value);
                else
                {
                    _ViewCount = value;
                    RaisePropertyChanged(nameof (ViewCount));
                }
            }
        }

        /// <summary>
        /// Formats PublishedAt as two-digit day, two-digit month and four-digit year joined by
        /// dots; a default PublishedAt gives 01.01.0001.
        /// </summary>
        public string PublishedAtAsString => PublishedAt.ToString("dd.MM.yyyy");

        /// <summary>
        /// Ignored by Realm and write-only, it exists so JSON deserialization can hand over the
        /// "_links" object; nothing is kept under this name.
        /// </summary>
        [Ignored]
        [JsonProperty("_links")]
        public ArticleLinks Links
        {
            set
            {
                // A null value sets all four URLs to null, while a present object with a missing
                // link yields an empty string, since ArticleLinks falls back to one.
                SelfUrl = value?.Self;
                ImageUrl = value?.Image;
                ThumbnailImageUrl = value?.ThumbnailImage;
                ContentUrl = value?.Content;
            }
        }

        #endregion
    }
}

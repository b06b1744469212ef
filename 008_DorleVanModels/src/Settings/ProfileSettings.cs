/*
 * Holds a profile's feature flags, CDN address, cover ratio, languages and nested branding, topic
 * and deep-link settings, filled by Newtonsoft.Json from a server payload and stored as a Realm
 * object. Categories come from a separate embedded record and links from an unstored endpoints
 * object. Both take this profile's Id when they are assigned, and a post-deserialization hook
 * copies the Id into the embedded record again once every JSON property has been read. Copies,
 * equality and hashing work over the same flat fields, and GetCoverSelectionActions turns the
 * flags into the actions offered for selected covers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using DorleVan.Models.Categories;
using DorleVan.Models.Categories.Topics;
using DorleVan.Models.Subscriptions;
using DorleVan.Models.Products;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Settings
{
    [Preserve(AllMembers = true)]
    public sealed class ProfileSettings : RealmObject, ICanBeCopied<ProfileSettings>
    {
        /// <summary>
        /// Backing field for TORDENIAEndpoints; that property is marked Ignored, so this value is
        /// not stored by Realm.
        /// </summary>
        TORDENIAEndpoints _tordeniaEndpoints;
		
		/// <summary>
		/// Primary key; it is also pushed into the embedded record and the endpoints object so that
		/// they are keyed alike.
		/// </summary>
		[PrimaryKey, JsonProperty("id"), DoNotNotify]
		public long Id { get; private set; }

        [JsonProperty("cdn")]
        [DoNotNotify]
        public string CdnUrl { get; private set; }

        [JsonProperty("online_search_enabled")]
        [DoNotNotify]
        public bool IsOnlineSearchEnabled { get; private set; }

        /// <summary>
        /// Stored under the column name "IsTTSTextWidgetEnabled" although the property is
        /// IsTTSEnabled, so renaming the property does not change the stored column.
        /// </summary>
        [MapTo("IsTTSTextWidgetEnabled")]
        [JsonProperty("tts_text_widget_enabled")]
        [DoNotNotify]
        public bool IsTTSEnabled { get; private set; }
        
        [JsonProperty("pdf_share_via_email_enabled")]
        [DoNotNotify]
        public bool IsPdfShareViaEmailEnabled { get; private set; }

        [JsonProperty("use_uncut_covers")]
        [DoNotNotify]
        public bool UseUncutCovers { get; private set; }

        [JsonProperty("keep_downloads")]
        [DoNotNotify]
        public bool ShouldKeepUnpublishedDownloads { get; private set; }

        [JsonProperty("cover_ratio")]
        [DoNotNotify]
        public float CoverRatio { get; private set; }

        [JsonProperty("supported_article_languages")]
        public IList<string> ContentLanguages { get; } = null;

        [JsonProperty("branding_settings")]
        [DoNotNotify]
        public BrandingSettings BrandingSettings { get; set; }


        [JsonProperty("topics_setting")]
        [DoNotNotify]
        public TopicSettings TopicSettings { get; private set; }

        [JsonProperty("deeplink_settings")]
        [DoNotNotify]
        public DynamicLinkSettings DynamicLinkSettings { get; private set; }

        /// <summary>
        /// With no embedded record, each call returns a fresh empty list, so items added to it are
        /// not kept anywhere.
        /// </summary>
        [Ignored]
        [JsonIgnore]
        public IList<CoverCategory> CoverCategories => Embedded_?.CoverCategories ?? new List<CoverCategory>();

        [Ignored]
        [JsonIgnore]
        public IList<ArticleCategory> ArticleCategories => Embedded_?.ArticleCategories ?? new List<ArticleCategory>();

        [Ignored]
        [JsonIgnore]
        public IList<KioskFileCategory> KioskFileCategories => Embedded_?.KioskFileCategories ?? new List<KioskFileCategory>();

        [Ignored]
        [JsonProperty("_links")]
        public TORDENIAEndpoints TORDENIAEndpoints
        {
            get { return _tordeniaEndpoints; }
            private set
            {
                // A null endpoints value is ignored, leaving the earlier one in place; a non-null
                // one gets this profile's current Id, so it has to be set after Id when both are
                // set.
                if (value != null)
                {
                    _tordeniaEndpoints = value;
                    _tordeniaEndpoints.Id = Id;
                }
            }
        }

        [JsonProperty("_embedded")]
        private ProfileSettingsEmbedded Embedded
        {
            get { return Embedded_; }
            set
            {
                // A null "_embedded" keeps the previous value; with none ever set, the category
                // getters return empty lists.
                if (value != null)
                {
                    Embedded_ = value;
                    // Gives the embedded record the same Id as this profile so both share one key.
                    // If Id is assigned later during deserialization, the key is set again afterwards.
                    Embedded_.Id = Id;
                }
            }
        }

        [JsonIgnore]
        [DoNotNotify]
        private ProfileSettingsEmbedded Embedded_ { get; set; }

        /// <summary>
        /// Runs after Json.NET has set every property; if "_embedded" came before "id" in the
        /// payload, the setter copied the old Id (0 on a new object), and this puts the final Id in
        /// place.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (Embedded_ != null)
                Embedded_.Id = Id;
        }

        [Preserve]
        public ProfileSettings()
        {

        }

        /// <summary>
        /// Goes through the Embedded setter, so a null argument leaves no embedded record; a
        /// non-null one gets Id 0, the default at this point.
        /// </summary>
        public ProfileSettings(ProfileSettingsEmbedded embedded)
        {
            Embedded = embedded;
        }

        public ProfileSettings(
            long id = 0,
            string cdnUrl = null,
            bool isOnlineSearchEnabled = false,
            bool isTTSEnabled = false,
            bool isPdfShareViaEmailEnabled = false,
            bool useUncutCovers = false,
            bool shouldKeepUnpublishedDownloads = false,
            float coverRatio = 0.7407407f,
            IList<string> contentLanguages = null,
            TORDENIAEndpoints tordeniaEndpoints = null,
            BrandingSettings brandingSettings = null,
            TopicSettings topicSettings = null,
            DynamicLinkSettings dynamicLinkSettings = null
            )
        {
            // Id is assigned before TORDENIAEndpoints so that the endpoints setter copies this Id
            // rather than 0.
            Id = id;
            CdnUrl = cdnUrl;
            IsOnlineSearchEnabled = isOnlineSearchEnabled;
            IsTTSEnabled = isTTSEnabled;
            IsPdfShareViaEmailEnabled = isPdfShareViaEmailEnabled;
            UseUncutCovers = useUncutCovers;
            ShouldKeepUnpublishedDownloads = shouldKeepUnpublishedDownloads;
            CoverRatio = coverRatio;
            // A null list becomes an empty one, so instances made by this constructor have a
            // non-null ContentLanguages.
            ContentLanguages = contentLanguages ?? new List<string>();
            TORDENIAEndpoints = tordeniaEndpoints;
            BrandingSettings = brandingSettings;
            TopicSettings = topicSettings;
            DynamicLinkSettings = dynamicLinkSettings;
        }
		
		public override string ToString()
        {
            return string.Format($"[ProfileSettings: Id={Id}, CdnUrl={CdnUrl}]");
        }

        public ProfileSettings CreateCopy()
        {
            // Copies the language list and asks the branding, topic and deep-link settings for
            // their own copies, but passes the same endpoints object. The copy is built without an
            // embedded record, so its category getters return empty lists.
            return new ProfileSettings(
                Id,
                CdnUrl,
                IsOnlineSearchEnabled,
                IsTTSEnabled,
                IsPdfShareViaEmailEnabled,
                UseUncutCovers,
                ShouldKeepUnpublishedDownloads,
                CoverRatio,
                new List<string>(ContentLanguages),
                TORDENIAEndpoints,
                BrandingSettings?.CreateCopy(),
                TopicSettings?.CreateCopy(),
                DynamicLinkSettings?.CreateCopy()
            );
        }
		
		public override bool Equals(object obj)
        {
            // Null or a different type gives false; otherwise the typed overload below decides.
            return obj is ProfileSettings s && Equals(s);
        }
		
        /// <summary>
        /// The scalar and nested values are compared as one tuple, using each member's own Equals;
        /// ContentLanguages is kept out of the tuple and compared separately through
        /// SequenceEqualSafe instead of by the list's own Equals. Embedded categories take no part.
        /// </summary>
        bool Equals(ProfileSettings other) =>
            (Id, CdnUrl, IsOnlineSearchEnabled, IsTTSEnabled, IsPdfShareViaEmailEnabled, UseUncutCovers, ShouldKeepUnpublishedDownloads, CoverRatio, TORDENIAEndpoints, BrandingSettings, TopicSettings, DynamicLinkSettings)
                .Equals((other.Id, other.CdnUrl, other.IsOnlineSearchEnabled, other.IsTTSEnabled, other.IsPdfShareViaEmailEnabled, other.UseUncutCovers, other.ShouldKeepUnpublishedDownloads, other.CoverRatio, other.TORDENIAEndpoints, other.BrandingSettings, other.TopicSettings, other.DynamicLinkSettings))
            && ContentLanguages.SequenceEqualSafe(other.ContentLanguages);
		
		/// <summary>
		/// Hashes ContentLanguages by its item count, so two equal settings hash the same.
		/// </summary>
		public override int GetHashCode() =>
			(Id, CdnUrl, IsOnlineSearchEnabled, IsTTSEnabled, IsPdfShareViaEmailEnabled, UseUncutCovers, CoverRatio, ShouldKeepUnpublishedDownloads, ContentLanguages?.Count, TORDENIAEndpoints, BrandingSettings, TopicSettings, DynamicLinkSettings).GetHashCode();
			
			/// <summary>
			/// Deletion is always offered. A profile without branding settings offers no dynamic
			/// link sharing.
			/// </summary>
			public IEnumerable<SelectionMode> GetCoverSelectionActions()
        {
            // Actions come out in a fixed order: Deletion, then ShareDynamicLink, then SharePdf.
            // For example, with sharing enabled in branding but no DynamicLinkSettings, and PDF
            // sharing on, this yields Deletion and SharePdf.
            yield return SelectionMode.Deletion;

            if (BrandingSettings?.IsSharingEnabled == true && DynamicLinkSettings != null)
                yield return SelectionMode.ShareDynamicLink;

            if (IsPdfShareViaEmailEnabled)
                yield return SelectionMode.SharePdf;
        }	
    }
}

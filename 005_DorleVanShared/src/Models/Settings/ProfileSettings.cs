/*
 * Maps a profile's settings from JSON into a Realm-persisted object and exposes the feature flags,
 * cover layout and sharing options derived from them. Each persisted property reads and writes
 * Realm storage once the object is managed; before that it uses a private backing field. When the
 * object is added to a Realm, RealmHelper.CopyToRealm moves those field values, the linked
 * settings objects and the language list into managed storage. The Id is mirrored onto the
 * embedded category object and the endpoints object so all three share one key. Equality, hashing
 * and copying cover the scalar settings and linked objects but leave out the embedded object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using DorleVan.Shared.Models.Categories.Topics;

namespace DorleVan.Shared.Models.Settings
{
    /// <summary>
    /// Woven ties the class to the nested RealmHelper, which Realm uses to create instances, copy
    /// unmanaged state into a Realm and read the primary key.
    /// </summary>
    [Preserve(true, false), Woven(typeof(ProfileSettings.RealmHelper))]
    public sealed class ProfileSettings : RealmObject, ICanBeCopied<ProfileSettings>
    {
        /// <summary>
        /// Not persisted (the property is marked Ignored), so it keeps its value only in memory,
        /// managed or not.
        /// </summary>
        private TORDENIAEndpoints _tordeniaEndpoints;

        /// <summary>
        /// These fields hold the values only while the object is unmanaged; once it is in a Realm,
        /// the properties read and write through GetValue/SetValue, and CopyToRealm transfers the
        /// field contents across.
        /// </summary>
        private long primaryKey;
        private string cdnUrl;
        private bool isOnlineSearchEnabled;
        private bool isTTSEnabled;
        private bool isPdfShareViaEmailEnabled;
        private bool useUncutCovers;
        private bool shouldKeepUnpublishedDownloads;
        private float coverRatio;
        private IList<string> contentLanguages;
        private BrandingSettings brandingSettings;
        private TopicSettings topicSettings;
        private DynamicLinkSettings dynamicLinkSettings;
        private ProfileSettingsEmbedded embedded;

        /// <summary>
        /// DoNotNotify stops PropertyChanged.Fody from adding its own notification, because each
        /// setter already calls RaisePropertyChanged on the unmanaged path.
        /// </summary>
        [JsonProperty(PropertyName = "id"), PrimaryKey, DoNotNotify]
        public long Id
        {
            get => IsManaged ? (long)GetValue(propertyName: nameof(Id)) : primaryKey;
            private set
            {
                if (IsManaged)
                {
                    // Primary keys go through SetValueUnique rather than SetValue.
                    SetValueUnique(propertyName: nameof(Id), value);
                }
                else
                {
                    primaryKey = value;
                    // Keeps the embedded object's primary key equal to this profile's Id, so a
                    // later Id change still reaches an embedded object that was already attached.
                    if (embedded != null)
                    {
                        embedded.Id = value;
                    }
                    RaisePropertyChanged(propertyName: nameof(Id));
                }
            }
        }

        [JsonProperty(PropertyName = "cdn"), DoNotNotify]
        public string CdnUrl
        {
            get => IsManaged ? (string)GetValue(propertyName: nameof(CdnUrl)) : cdnUrl;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(CdnUrl), value);
                }
                else
                {
                    cdnUrl = value;
                    RaisePropertyChanged(propertyName: nameof(CdnUrl));
                }
            }
        }

        [JsonProperty(PropertyName = "online_search_enabled"), DoNotNotify]
        public bool IsOnlineSearchEnabled
        {
            get => IsManaged ? (bool)GetValue(propertyName: nameof(IsOnlineSearchEnabled)) : isOnlineSearchEnabled;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(IsOnlineSearchEnabled), value);
                }
                else
                {
                    isOnlineSearchEnabled = value;
                    RaisePropertyChanged(propertyName: nameof(IsOnlineSearchEnabled));
                }
            }
        }

        /// <summary>
        /// MapTo stores this value under the column name IsTTSTextWidgetEnabled, so GetValue and
        /// SetValue must use that name, while change notification still uses the C# property name.
        /// </summary>
        [JsonProperty(PropertyName = "tts_text_widget_enabled"), MapTo("IsTTSTextWidgetEnabled"), DoNotNotify]
        public bool IsTTSEnabled
        {
            get => IsManaged ? (bool)GetValue(propertyName: "IsTTSTextWidgetEnabled") : isTTSEnabled;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: "IsTTSTextWidgetEnabled", value);
                }
                else
                {
                    isTTSEnabled = value;
                    RaisePropertyChanged(propertyName: nameof(IsTTSEnabled));
                }
            }
        }

        [JsonProperty(PropertyName = "pdf_share_via_email_enabled"), DoNotNotify]
        public bool IsPdfShareViaEmailEnabled
        {
            get => IsManaged ? (bool)GetValue(propertyName: nameof(IsPdfShareViaEmailEnabled)) : isPdfShareViaEmailEnabled;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(IsPdfShareViaEmailEnabled), value);
                }
                else
                {
                    isPdfShareViaEmailEnabled = value;
                    RaisePropertyChanged(propertyName: nameof(IsPdfShareViaEmailEnabled));
                }
            }
        }

        [JsonProperty(PropertyName = "use_uncut_covers"), DoNotNotify]
        public bool UseUncutCovers
        {
            get => IsManaged ? (bool)GetValue(propertyName: nameof(UseUncutCovers)) : useUncutCovers;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(UseUncutCovers), value);
                }
                else
                {
                    useUncutCovers = value;
                    RaisePropertyChanged(propertyName: nameof(UseUncutCovers));
                }
            }
        }

        [JsonProperty(PropertyName = "keep_downloads"), DoNotNotify]
        public bool ShouldKeepUnpublishedDownloads
        {
            get => IsManaged ? (bool)GetValue(propertyName: nameof(ShouldKeepUnpublishedDownloads)) : shouldKeepUnpublishedDownloads;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(ShouldKeepUnpublishedDownloads), value);
                }
                else
                {
                    shouldKeepUnpublishedDownloads = value;
                    RaisePropertyChanged(propertyName: nameof(ShouldKeepUnpublishedDownloads));
                }
            }
        }

        [JsonProperty(PropertyName = "cover_ratio"), DoNotNotify]
        public float CoverRatio
        {
            get => IsManaged ? (float)GetValue(propertyName: nameof(CoverRatio)) : coverRatio;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(CoverRatio), value);
                }
                else
                {
                    coverRatio = value;
                    RaisePropertyChanged(propertyName: nameof(CoverRatio));
                }
            }
        }

        [JsonProperty(PropertyName = "supported_article_languages")]
        public IList<string> ContentLanguages => contentLanguages ??= GetListValue<string>(propertyName: nameof(ContentLanguages));

        [JsonProperty(PropertyName = "branding_settings"), DoNotNotify]
        public BrandingSettings BrandingSettings
        {
            get => IsManaged ? (BrandingSettings)GetValue(propertyName: nameof(BrandingSettings)) : brandingSettings;
            set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(BrandingSettings), value);
                }
                else
                {
                    brandingSettings = value;
                    RaisePropertyChanged(propertyName: nameof(BrandingSettings));
                }
            }
        }

        [JsonProperty(PropertyName = "topics_setting"), DoNotNotify]
        public TopicSettings TopicSettings
        {
            get => IsManaged ? (TopicSettings)GetValue(propertyName: nameof(TopicSettings)) : topicSettings;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(TopicSettings), value);
                }
                else
                {
                    topicSettings = value;
                    RaisePropertyChanged(propertyName: nameof(TopicSettings));
                }
            }
        }

        [JsonProperty(PropertyName = "deeplink_settings"), DoNotNotify]
        public DynamicLinkSettings DynamicLinkSettings
        {
            get => IsManaged ? (DynamicLinkSettings)GetValue(propertyName: nameof(DynamicLinkSettings)) : dynamicLinkSettings;
            private set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(DynamicLinkSettings), value);
                }
                else
                {
                    dynamicLinkSettings = value;
                    RaisePropertyChanged(propertyName: nameof(DynamicLinkSettings));
                }
            }
        }

        /// <summary>
        /// These pass-through lists read from the embedded object and are not persisted on this
        /// class. They assume an embedded object is present, since Embedded_ is dereferenced
        /// without a null check.
        /// </summary>
        [Ignored, JsonIgnore]
        public IList<Categories.CoverCategory> CoverCategories => Embedded_.CoverCategories;

        [Ignored, JsonIgnore]
        public IList<Categories.ArticleCategory> ArticleCategories => Embedded_.ArticleCategories;

        [Ignored, JsonIgnore]
        public IList<Categories.KioskFileCategory> KioskFileCategories => Embedded_.KioskFileCategories;

        /// <summary>
        /// The endpoints come only from JSON "_links" and are not stored in Realm. A null value
        /// keeps the current endpoints.
        /// </summary>
        [Ignored, JsonProperty(PropertyName = "_links")]
        public TORDENIAEndpoints TORDENIAEndpoints
        {
            get => _tordeniaEndpoints;
            private set
            {
                if (value != null)
                {
                    _tordeniaEndpoints = value;
                    // Setting TORDENIAEndpoints before Id leaves the endpoints carrying the old Id, so
                    // Id must be assigned first, as the constructor does.
                    _tordeniaEndpoints.Id = Id;
                }
            }
        }

        [Preserve]
        public ProfileSettings()
        {
        }

        /// <summary>
        /// The embedded object is assigned through the Embedded setter, so it receives this
        /// instance's current Id, which is 0 here. An Id assigned afterwards on the unmanaged
        /// object propagates to it.
        /// </summary>
        public ProfileSettings(ProfileSettingsEmbedded embedded)
        {
            Embedded = embedded;
        }

        /// <summary>
        /// The default cover ratio is 1f / 1.35f, about 0.741. All assignments go through the
        /// setters of a not-yet-managed object, so they fill the backing fields and raise
        /// PropertyChanged.
        /// </summary>
        public ProfileSettings(long id = default,
                               string cdnUrl = default,
                               bool isOnlineSearchEnabled = default,
                               bool isTTSEnabled = default,
                               bool isPdfShareViaEmailEnabled = default,
                               bool useUncutCovers = default,
                               bool shouldKeepUnpublishedDownloads = default,
                               float coverRatio = 1f / 1.35f,
                               IList<string> contentLanguages = default,
                               TORDENIAEndpoints tordeniaEndpoints = default,
                               BrandingSettings brandingSettings = default,
                               TopicSettings topicSettings = default,
                               DynamicLinkSettings dynamicLinkSettings = default)
        {
            Id = id;
            CdnUrl = cdnUrl;
            IsOnlineSearchEnabled = isOnlineSearchEnabled;
            IsTTSEnabled = isTTSEnabled;
            IsPdfShareViaEmailEnabled = isPdfShareViaEmailEnabled;
            UseUncutCovers = useUncutCovers;
            ShouldKeepUnpublishedDownloads = shouldKeepUnpublishedDownloads;
            CoverRatio = coverRatio;
            // The field is set directly because ContentLanguages has no setter; a null argument
            // becomes an empty list, so the getter never falls through to GetListValue for this
            // instance.
            this.contentLanguages = contentLanguages ?? new List<string>();
            TORDENIAEndpoints = tordeniaEndpoints;
            BrandingSettings = brandingSettings;
            TopicSettings = topicSettings;
            DynamicLinkSettings = dynamicLinkSettings;
        }

        public override string ToString()
        {
            return $"[{nameof(ProfileSettings)}: {nameof(Id)}={Id}, {nameof(CdnUrl)}={CdnUrl}]";
        }

        public ProfileSettings CreateCopy()
        {
            // The language list and the linked settings objects are duplicated, but the endpoints
            // object is passed as the same instance. The constructor then re-stamps its Id with
            // the same value. The embedded object is not carried over to the copy.
            return new ProfileSettings(id: Id,
                                       cdnUrl: CdnUrl,
                                       isOnlineSearchEnabled: IsOnlineSearchEnabled,
                                       isTTSEnabled: IsTTSEnabled,
                                       isPdfShareViaEmailEnabled: IsPdfShareViaEmailEnabled,
                                       useUncutCovers: UseUncutCovers,
                                       shouldKeepUnpublishedDownloads: ShouldKeepUnpublishedDownloads,
                                       coverRatio: CoverRatio,
                                       contentLanguages: new List<string>(collection: ContentLanguages),
                                       tordeniaEndpoints: TORDENIAEndpoints,
                                       brandingSettings: BrandingSettings?.CreateCopy(),
                                       topicSettings: TopicSettings?.CreateCopy(),
                                       dynamicLinkSettings: DynamicLinkSettings?.CreateCopy());
        }

        public override bool Equals(object obj)
        {
            return obj is ProfileSettings other && Equals(other: other);
        }

        /// <summary>
        /// ValueTuple holds at most seven items before a nested "rest" tuple, hence the inner
        /// tuple. Each element is compared with its default equality comparer. The languages are
        /// compared as sequences, and the embedded object takes no part.
        /// </summary>
        private bool Equals(ProfileSettings other)
        {
            return (Id, CdnUrl, IsOnlineSearchEnabled, IsTTSEnabled, IsPdfShareViaEmailEnabled, UseUncutCovers, ShouldKeepUnpublishedDownloads, (CoverRatio, TORDENIAEndpoints, BrandingSettings, TopicSettings, DynamicLinkSettings)).Equals(
                (other.Id, other.CdnUrl, other.IsOnlineSearchEnabled, other.IsTTSEnabled, other.IsPdfShareViaEmailEnabled, other.UseUncutCovers, other.ShouldKeepUnpublishedDownloads, (other.CoverRatio, other.TORDENIAEndpoints, other.BrandingSettings, other.TopicSettings, other.DynamicLinkSettings))) && 
                ContentLanguages.SequenceEqualSafe(second: other.ContentLanguages);
        }

        public override int GetHashCode()
        {
            // Only the language count is hashed, not the items. For example, ["en","de"] and
            // ["de","en"] hash alike although Equals tells them apart, which keeps the hash
            // consistent with Equals.
            return (Id, CdnUrl, IsOnlineSearchEnabled, IsTTSEnabled, IsPdfShareViaEmailEnabled, UseUncutCovers, CoverRatio, (ShouldKeepUnpublishedDownloads, ContentLanguages?.Count, TORDENIAEndpoints, BrandingSettings, TopicSettings, DynamicLinkSettings)).GetHashCode();
        }

        /// <summary>
        /// The actions are evaluated lazily on each enumeration, so they reflect the settings at
        /// that moment. Deletion is always first. For example, with sharing enabled, no dynamic
        /// link settings and PDF share on, the result is Deletion followed by SharePdf.
        /// </summary>
        public IEnumerable<SelectionMode> GetCoverSelectionActions()
        {
            yield return SelectionMode.Deletion;

            // A profile without branding settings offers no dynamic link sharing.
            if (BrandingSettings?.IsSharingEnabled == true && DynamicLinkSettings != null)
            {
                yield return SelectionMode.ShareDynamicLink;
            }

            if (IsPdfShareViaEmailEnabled)
            {
                yield return SelectionMode.SharePdf;
            }
        }

        #region embedded class

        /// <summary>
        /// This is the persisted link to the embedded object. It is JsonIgnore so that JSON only
        /// reaches it through Embedded, whose setter also syncs the Id.
        /// </summary>
        [JsonIgnore, DoNotNotify]
        private ProfileSettingsEmbedded Embedded_
        {
            get => IsManaged ? (ProfileSettingsEmbedded)GetValue(propertyName: nameof(Embedded_)) : embedded;

            set
            {
                if (IsManaged)
                {
                    SetValue(propertyName: nameof(Embedded_), value);
                }
                else
                {
                    embedded = value;
                    RaisePropertyChanged(propertyName: nameof(Embedded_));
                }
            }
        }

        /// <summary>
        /// This private property is the JSON entry point for "_embedded". Newtonsoft sets it
        /// because of the JsonProperty attribute.
        /// </summary>
        [JsonProperty(PropertyName = "_embedded")]
        private ProfileSettingsEmbedded Embedded
        {
            get => Embedded_;
            set
            {
                // Null from JSON is ignored; otherwise the embedded object takes this profile's Id
                // as its primary key, and a later Id assignment updates it as well.
                if (value != null)
                {
                    Embedded_ = value;
                    Embedded_.Id = Id;
                }
            }
        }
        
        #endregion

        #region Realm helper

        /// <summary>
        /// Realm calls this helper in place of generated accessors. CreateInstance returns a plain
        /// unmanaged object, and CreateAccessor returns null.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance()
            {
                return new ProfileSettings();
            }

            public ManagedAccessor CreateAccessor()
            {
                return null;
            }

            // ReSharper disable once MemberCanBePrivate.Global
            // ReSharper disable once UnusedParameter.Global
            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var managed = (ProfileSettings) instance;

                // With skipDefaults set, fields still at their default are not written. For
                // example, a null cdnUrl or a coverRatio of 0 is skipped, while false flags are
                // skipped as well.
                if (!skipDefaults || managed.cdnUrl != null) { managed.CdnUrl = managed.cdnUrl; }
                if (!skipDefaults || managed.isOnlineSearchEnabled != default) { managed.IsOnlineSearchEnabled = managed.isOnlineSearchEnabled; }
                if (!skipDefaults || managed.isTTSEnabled != default) { managed.IsTTSEnabled = managed.isTTSEnabled; }
                if (!skipDefaults || managed.isPdfShareViaEmailEnabled != default) { managed.IsPdfShareViaEmailEnabled = managed.isPdfShareViaEmailEnabled; }
                if (!skipDefaults || managed.useUncutCovers != default) { managed.UseUncutCovers = managed.useUncutCovers; }
                if (!skipDefaults || managed.shouldKeepUnpublishedDownloads != default) { managed.ShouldKeepUnpublishedDownloads = managed.shouldKeepUnpublishedDownloads; }
                if (!skipDefaults || managed.coverRatio != default) { managed.CoverRatio = managed.coverRatio; }
                // Each linked object is added to the same Realm before it is linked, and update
                // lets an existing object with the same primary key be overwritten. The link
                // itself is assigned regardless of skipDefaults, so a null field clears it.
                if (managed.brandingSettings != null)
                {
                    managed.Realm.Add(managed.brandingSettings, update);
                }

                managed.BrandingSettings = managed.brandingSettings;
                
                if (managed.topicSettings != null)
                {
                    managed.Realm.Add(managed.topicSettings, update);
                }

                managed.TopicSettings = managed.topicSettings;
                
                if (managed.dynamicLinkSettings != null)
                {
                    managed.Realm.Add(managed.dynamicLinkSettings, update);
                }

                managed.DynamicLinkSettings = managed.dynamicLinkSettings;
                
                if (managed.embedded != null)
                {
                    managed.Realm.Add(managed.embedded, update);
                }

                managed.Embedded_ = managed.embedded;

                // The unmanaged list is taken out and the cache is cleared, so ContentLanguages
                // now fetches the managed list. PopulateCollection then copies the items into it.
                var toCollection = managed.contentLanguages;
                managed.contentLanguages = null;

                Realms.CollectionExtensions.PopulateCollection(toCollection, managed.ContentLanguages, update, skipDefaults);
            }

            // ReSharper disable once UnusedParameter.Global
            // ReSharper disable once MemberCanBePrivate.Global
            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                var managed = (ProfileSettings) instance;
                value = managed.Id;
                return true;
            }
        }

        #endregion
    }
}

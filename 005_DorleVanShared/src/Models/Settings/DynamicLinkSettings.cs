/*
 * Holds dynamic link configuration that is read from JSON and persisted as a Realm object. It
 * compares instances by value across all ten stored fields and can produce an independent copy. On
 * each access it builds the iOS, Android and social meta tag parameter objects that the Firebase
 * dynamic links plugin expects. Stored values are set only by the constructors or by JSON and
 * Realm population.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using System;

namespace DorleVan.Shared.Models.Settings
{
    /// <summary>
    /// Preserve keeps every member through linker trimming, so the setters used by Realm and
    /// Json.NET stay available.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class DynamicLinkSettings : RealmObject, ICanBeCopied<DynamicLinkSettings>
    {
        #region RealmProperties

        /// <summary>
        /// Json.NET can fill the private setter because the property carries JsonProperty.
        /// DoNotNotify leaves this property without property-change notifications.
        /// </summary>
        [JsonProperty("base_link")]
        [DoNotNotify]
        public string BaseLink { get; private set; }
        
        [JsonProperty("domain_uri_prefix")]
        [DoNotNotify]
        public string DomainUriPrefix { get; private set; }
        
        [JsonProperty("ios_bundle_id")]
        [DoNotNotify]
        public string iOSBundleId { get; private set; }
        
        [JsonProperty("ios_app_store_id")]
        [DoNotNotify]
        public string iOSAppStoreId { get; private set; }
        
        [JsonProperty("ios_minimum_app_version")]
        [DoNotNotify]
        public string iOSMinimumAppVersion { get; private set; }
        
        [JsonProperty("android_package_name")]
        [DoNotNotify]
        public string AndroidPackageName { get; private set; }
        
        /// <summary>
        /// This is the only numeric field. When the JSON key is absent it stays 0, not null.
        /// </summary>
        [JsonProperty("android_minimum_app_version")]
        [DoNotNotify]
        public int AndroidMinimumAppVersion { get; private set; }

        [JsonProperty("app_social_meta_tag_title")]
        [DoNotNotify]
        public string AppSocialMetaTagTitle { get; private set; }

        [JsonProperty("app_social_meta_tag_description")]
        [DoNotNotify]
        public string AppSocialMetaTagDescription { get; private set; }

        [JsonProperty("app_social_meta_tag_image_url")]
        [DoNotNotify]
        public string AppSocialMetaTagImageUrl { get; private set; }
        #endregion

        /// <summary>
        /// Required by Realms
        /// </summary>
        [Preserve]
        public DynamicLinkSettings()
        {
        }

        /// <summary>
        /// Every argument is optional, so calling this with no arguments leaves all strings null
        /// and the version 0.
        /// </summary>
        public DynamicLinkSettings(string baseLink = default, string domainUriPrefix = default, string iosBundleId = default, string iosAppStoreId = default, string iosMinimumAppVersion = default, string androidPackageName = default, int androidMinimumAppVersion = default, string appSocialMetaTagTitle = default, string appSocialMetaTagDescription = default, string appSocialMetaTagImageUrl = default)
        {
            BaseLink = baseLink;
            DomainUriPrefix = domainUriPrefix;
            iOSBundleId = iosBundleId;
            iOSAppStoreId = iosAppStoreId;
            iOSMinimumAppVersion = iosMinimumAppVersion;
            AndroidPackageName = androidPackageName;
            AndroidMinimumAppVersion = androidMinimumAppVersion;
            AppSocialMetaTagTitle = appSocialMetaTagTitle;
            AppSocialMetaTagDescription = appSocialMetaTagDescription;
            AppSocialMetaTagImageUrl = appSocialMetaTagImageUrl;
        }

        /// <summary>
        /// Any non-DynamicLinkSettings value, including null, fails the pattern and gives false.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is DynamicLinkSettings other
                && Equals(other);

        /// <summary>
        /// The ten values are packed into one tuple, with the last three in a nested tuple, and
        /// compared element by element. Strings therefore compare by content, and two nulls in the
        /// same position count as equal.
        /// </summary>
        public bool Equals(DynamicLinkSettings other) =>
            (BaseLink, DomainUriPrefix, iOSBundleId, iOSAppStoreId, iOSMinimumAppVersion, AndroidPackageName, AndroidMinimumAppVersion, (AppSocialMetaTagTitle, AppSocialMetaTagDescription, AppSocialMetaTagImageUrl)).Equals((other.BaseLink, other.DomainUriPrefix, other.iOSBundleId, other.iOSAppStoreId, other.iOSMinimumAppVersion, other.AndroidPackageName, other.AndroidMinimumAppVersion, (other.AppSocialMetaTagTitle, other.AppSocialMetaTagDescription, other.AppSocialMetaTagImageUrl)));

        /// <summary>
        /// This hashes the same tuple that Equals compares, so instances that are equal get equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode() =>
            (BaseLink, DomainUriPrefix, iOSBundleId, iOSAppStoreId, iOSMinimumAppVersion, AndroidPackageName, AndroidMinimumAppVersion, (AppSocialMetaTagTitle, AppSocialMetaTagDescription, AppSocialMetaTagImageUrl)).GetHashCode();

        /// <summary>
        /// Constructing the copy with new yields an unmanaged instance holding the same ten values,
        /// so it is Equal to this one.
        /// </summary>
        public DynamicLinkSettings CreateCopy() =>
            new DynamicLinkSettings(BaseLink, DomainUriPrefix, iOSBundleId, iOSAppStoreId, iOSMinimumAppVersion, AndroidPackageName, AndroidMinimumAppVersion, AppSocialMetaTagTitle, AppSocialMetaTagDescription, AppSocialMetaTagImageUrl);

        /// <summary>
        /// A new parameter object is built on every read. The nulls fill the plugin parameters this
        /// class does not store.
        /// </summary>
        public Plugin.Firebase.DynamicLinks.Parameters.iOSParameters iOSParameters =>
            new Plugin.Firebase.DynamicLinks.Parameters.iOSParameters(iOSBundleId, iOSAppStoreId, null, null, null, null, iOSMinimumAppVersion);
        
        public Plugin.Firebase.DynamicLinks.Parameters.AndroidParameters AndroidParameters =>
            new Plugin.Firebase.DynamicLinks.Parameters.AndroidParameters(AndroidPackageName, null, AndroidMinimumAppVersion);

        /// <summary>
        /// Passes the three meta tag fields in title, description and image order.
        /// </summary>
        public Plugin.Firebase.DynamicLinks.Parameters.SocialMetaTagParameters AppSocialMetaTagParameters =>
            new Plugin.Firebase.DynamicLinks.Parameters.SocialMetaTagParameters(AppSocialMetaTagTitle, AppSocialMetaTagDescription, AppSocialMetaTagImageUrl);
    }
}

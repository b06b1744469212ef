/*
 * Holds the category, subscription, link and product lists parsed from a profile's "_embedded"
 * JSON and persists them in Realm under the same primary key as the owning profile. Each list is
 * fetched lazily and cached in a field. When the object is added to a Realm, CopyToRealm swaps
 * every cached unmanaged list for its managed counterpart and copies the items across.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Subscriptions;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Settings
{
    [Preserve(true, false), Woven(typeof(ProfileSettingsEmbedded.RealmHelper))]
    public class ProfileSettingsEmbedded : RealmObject
    {
        #region members

        /// <summary>
        /// Used only while unmanaged. The owning ProfileSettings sets it, and the setter is
        /// internal for that reason.
        /// </summary>
        private long primaryKey;

        /// <summary>
        /// These are list caches filled on first access. CopyToRealm clears each one so the next
        /// read returns the managed list.
        /// </summary>
        private IList<CoverCategory> coverCategories;
        private IList<ArticleCategory> articleCategories;
        private IList<KioskFileCategory> kioskFileCategories;
        private IList<SubscriptionType> subscriptionTypes;
        private IList<ExternalLink> externalLinks;
        private IList<Product> products;

        #endregion

        [PrimaryKey, DoNotNotify]
        public long Id
        {
            get => IsManaged ? (long)GetValue(propertyName: nameof(Id)) : primaryKey;
            internal set
            {
                if (IsManaged)
                {
                    SetValueUnique(propertyName: nameof(Id), value);
                }
                else
                {
                    primaryKey = value;
                    RaisePropertyChanged(propertyName: nameof(Id));
                }
            }
        }

        /// <summary>
        /// MapTo persists this list under the name Categories, so the lookup has to use that name
        /// rather than nameof.
        /// </summary>
        [MapTo("Categories"), JsonProperty(PropertyName = "categories")]
        public IList<CoverCategory> CoverCategories => coverCategories ??= GetListValue<CoverCategory>(propertyName: "Categories");

        [JsonProperty(PropertyName = "article_categories")]
        public IList<ArticleCategory> ArticleCategories => articleCategories ??= GetListValue<ArticleCategory>(propertyName: nameof(ArticleCategories));

        [JsonProperty(PropertyName = "download_categories")]
        public IList<KioskFileCategory> KioskFileCategories => kioskFileCategories ??= GetListValue<KioskFileCategory>(propertyName: nameof(KioskFileCategories));

        /// <summary>
        /// These three lists are private: JSON fills them and Realm stores them, but no public
        /// member of this class exposes them.
        /// </summary>
        [JsonProperty(PropertyName = "subscription_types")]
        private IList<SubscriptionType> SubscriptionTypes => subscriptionTypes ??= GetListValue<SubscriptionType>(propertyName: nameof(SubscriptionTypes));

        [JsonProperty(PropertyName = "external_links")]
        private IList<ExternalLink> ExternalLinks => externalLinks ??= GetListValue<ExternalLink>(propertyName: nameof(ExternalLinks));

        [JsonProperty(PropertyName = "products")]
        private IList<Product> Products => products ??= GetListValue<Product>(propertyName: nameof(Products));

        #region constructors

        [Preserve]
        public ProfileSettingsEmbedded() { }

        #endregion

        #region Realm helper

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance()
            {
                return new ProfileSettingsEmbedded();
            }

            public ManagedAccessor CreateAccessor()
            {
                return null;
            }

            [Preserve]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var managed = (ProfileSettingsEmbedded) instance;

                var unmanagedCoverCategories = managed.coverCategories;
                managed.coverCategories = null;
                Realms.CollectionExtensions.PopulateCollection(unmanagedCoverCategories, managed.CoverCategories, update, skipDefaults);

                var unmanagedArticleCategories = managed.articleCategories;
                managed.articleCategories = null;
                Realms.CollectionExtensions.PopulateCollection(unmanagedArticleCategories, managed.ArticleCategories, update, skipDefaults);

                var unmanagedKioskFileCategories = managed.kioskFileCategories;
                managed.kioskFileCategories = null;
                Realms.CollectionExtensions.PopulateCollection(unmanagedKioskFileCategories, managed.KioskFileCategories, update, skipDefaults);

                var unmanagedSubscriptionTypes = managed.subscriptionTypes;
                managed.subscriptionTypes = null;
                Realms.CollectionExtensions.PopulateCollection(unmanagedSubscriptionTypes, managed.SubscriptionTypes, update, skipDefaults);

                var unmanagedExternalLinks = managed.externalLinks;
                managed.externalLinks = null;
                Realms.CollectionExtensions.PopulateCollection(unmanagedExternalLinks, managed.ExternalLinks, update, skipDefaults);

                var unmanagedProducts = managed.products;
                managed.products = null;
                Realms.CollectionExtensions.PopulateCollection(unmanagedProducts, managed.Products, update, skipDefaults);
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                var managed = (ProfileSettingsEmbedded) instance;
                value = managed.Id;
                return true;
            }
        }

        #endregion
    }
}

/*
 * Holds the category, subscription type, external link and product lists that arrive under a
 * profile's "_embedded" JSON object, stored in Realm as a record of its own. Its Id is not read
 * from JSON; the owning profile sets it to the profile's own Id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DorleVan.Models.Categories;
using DorleVan.Models.Subscriptions;
using DorleVan.Models.Products;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Settings
{
    [Preserve(AllMembers = true)]
    public class ProfileSettingsEmbedded : RealmObject
    {
		[PrimaryKey, DoNotNotify]
		public long Id {get; internal set;}

        [MapTo("Categories")]
        [JsonProperty("categories")]
        public IList<CoverCategory> CoverCategories { get; } = null;

        [JsonProperty("article_categories")]
        public IList<ArticleCategory> ArticleCategories { get; } = null;

        [JsonProperty("download_categories")]
        public IList<KioskFileCategory> KioskFileCategories { get; } = null;

        /// <summary>
        /// These three lists are filled from JSON but are private, so only code inside this class
        /// can read them.
        /// </summary>
        [JsonProperty("subscription_types")]
        private IList<SubscriptionType> SubscriptionTypes { get; } = null;

        [JsonProperty("external_links")]
        private IList<ExternalLink> ExternalLinks { get; } = null;

        [JsonProperty("products")]
        private IList<Product> Products { get; } = null;

        [Preserve]
        public ProfileSettingsEmbedded()
        {

        }
    }
}

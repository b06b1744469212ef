using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Utility;
using Realms;

namespace DorleVan.Models.Settings
{
    /// <summary>
    /// Realm-persisted copy of the server settings. The list properties are getter-only because
    /// Realm supplies and manages the list instances; Json.NET fills them by adding to those
    /// existing lists.
    /// </summary>
    public class AppSettingsEmbedded : RealmObject
    {
        /// <summary>
        /// Kept explicitly so that linker trimming does not drop the parameterless constructor
        /// Realm needs to create instances.
        /// </summary>
        [Preserve]
        public AppSettingsEmbedded() : base()
        {
        }

        #region Realm Properties

        /// <summary>
        /// Local primary key.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public long Id { get; internal set; }
        #endregion

        #region API Properties

        /// <summary>
        /// Cover categories.
        /// </summary>
        [MapTo("Categories")]
        [JsonProperty("categories")]
        [Preserve]
        public IList<CoverCategory> CoverCategories { get; }

        /// <summary>
        /// Table of contents categories.
        /// </summary>
        [JsonProperty("article_categories")]
        [Preserve]
        public IList<ArticleCategory> ArticleCategories { get; }

        /// <summary>
        /// Subscription types offered to the readers.
        /// </summary>
        [JsonProperty("subscription_types")]
        [Preserve]
        private IList<SubscriptionType> SubscriptionTypes { get; }

        /// <summary>
        /// Array of settings meant for storing external links.
        /// </summary>
        [JsonProperty("external_links")]
        [Preserve]
        private IList<ExternalLink> ExternalLinks { get; }

        #endregion

    }
}

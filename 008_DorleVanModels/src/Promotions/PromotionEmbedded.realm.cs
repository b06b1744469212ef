/*
 * Holds an ordered list of PromotionItem objects as a Realm object with no primary key, read from
 * the JSON field promotions. While the object is unmanaged, the list lives in a private field.
 * When the object is copied into a Realm, the nested helper moves those items into the
 * Realm-backed list, and later reads go through the base class's list accessor. CreateCopy builds
 * a detached deep copy by copying each item.
 */
using DorleVan.Models.Covers;
using DorleVan.Models.Magazines;
using Realms;
using Realms.Weaving;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using Newtonsoft.Json;

namespace DorleVan.Models.Promotions
{
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(PromotionEmbedded.RealmHelper))]
    public sealed class PromotionEmbedded : RealmObject, System.ICanBeCopied<PromotionEmbedded>
    {
        /// <summary>
        /// Holds either the list given to the constructor or the list fetched by the getter; null
        /// means the getter must fetch it again.
        /// </summary>
        private IList<PromotionItem> _promotionItems;
        #pragma warning disable 414, 169, 649
        [Preserve]
        public PromotionEmbedded()
        #pragma warning restore 414, 169, 649
        {
        }

        public PromotionEmbedded(IList<PromotionItem> promotionItems = null)
        {
            this._promotionItems = promotionItems;
        }

        [JsonProperty("promotions")]
        [Preserve]
        [WovenProperty]
        public IList<PromotionItem> PromotionItems
        {
            get
            {
                // Only a null cache triggers a fetch, so a list passed to the constructor is
                // returned as it is until CopyToRealm clears it.
                if (this._promotionItems == null)
                {
                    this._promotionItems = GetListValue<PromotionItem>("PromotionItems");
                }
                return this._promotionItems;
            }
        }

        [Preserve]
        private class RealmHelper : IRealmObjectHelper
        {
            [Realms.Preserve]
            public void CopyToRealm(Realms.IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var target = (PromotionEmbedded)instance;


                var promotionItems = target._promotionItems;
                // Clearing must come before reading PromotionItems, otherwise the getter would
                // return the same constructor list and the items would be populated into
                // themselves rather than into the Realm list.
                target._promotionItems = null;
                Realms.CollectionExtensions.PopulateCollection(promotionItems, target.PromotionItems, update, skipDefaults);
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
            {
                // No primary key exists, so this reports failure with a null value.
                value = null;
                return false;
            }

            [Preserve]
            public IRealmObjectBase CreateInstance()
            {
                return new PromotionEmbedded();
            }

            [Realms.Preserve]
            public Realms.ManagedAccessor CreateAccessor()
            {
                return null;
            }
        }

        /// <summary>
        /// A null list stays null; otherwise each item is copied through its own CreateCopy into a
        /// new List.
        /// </summary>
        public PromotionEmbedded CreateCopy() => new PromotionEmbedded(this.PromotionItems?.Select(x => x.CreateCopy()).ToList());
    }
}

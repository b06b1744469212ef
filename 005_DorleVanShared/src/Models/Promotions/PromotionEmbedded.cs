/*
 * Holds a promotion list read from JSON under "promotions" and persisted as a Realm object.
 * Equality and hashing both compare the items in order. CreateCopy builds a new instance whose
 * list holds a copy of each item.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Realms;

namespace DorleVan.Shared.Models.Promotions
{
    [Preserve(AllMembers = true)]
    public sealed class PromotionEmbedded : RealmObject, ICanBeCopied<PromotionEmbedded>
    {
        /// <summary>
        /// Parameterless constructor for Realm, which needs one to create instances when it reads
        /// stored objects.
        /// </summary>
        [Preserve]
        public PromotionEmbedded() { }

        /// <summary>
        /// A null argument leaves PromotionItems null.
        /// </summary>
        public PromotionEmbedded(IList<PromotionItem> promotionItems = null)
        {
            PromotionItems = promotionItems;
        }

        /// <summary>
        /// Hashes the list elements, as Equals compares them, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() => (PromotionItems ?? Enumerable.Empty<PromotionItem>()).Aggregate(17, (h, x) => unchecked(h * 31 + (x?.GetHashCode() ?? 0)));

        public override bool Equals(object obj)
        {
            return
                obj is PromotionEmbedded promotionEmbed &&
                PromotionItems.SequenceEqualSafe(promotionEmbed.PromotionItems);
        }

        public override string ToString()
        {
            return $"[{nameof(PromotionEmbedded)}: ItemsCount={PromotionItems?.Count}]";
        }

        [JsonProperty("promotions")]
        [Preserve]
        public IList<PromotionItem> PromotionItems { get; }

        /// <summary>
        /// A null list stays null in the copy; otherwise each item is replaced by the result of its
        /// own CreateCopy, in the same order.
        /// </summary>
        public PromotionEmbedded CreateCopy() => new(PromotionItems?.Select(x => x.CreateCopy()).ToList());
    }
}

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Realms;

namespace DorleVan.Shared.Models.Promotions
{
    /// <summary>
    /// Realm-stored wrapper around a list of promotions that is read from the "promotions" JSON
    /// key.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class PromotionEmbedded : RealmObject, ICanBeCopied<PromotionEmbedded>
    {
        [Preserve]
        public PromotionEmbedded() { }

        /// <summary>
        /// A null argument leaves PromotionItems null, and GetHashCode then throws.
        /// </summary>
        public PromotionEmbedded(IList<PromotionItem> promotionItems = null)
        {
            PromotionItems = promotionItems;
        }

        /// <summary>
        /// Hashes the list reference while Equals compares its elements, so equal instances need
        /// not hash alike.
        /// </summary>
        public override int GetHashCode() => PromotionItems.GetHashCode();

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
        /// Deep copy: each item is copied and the result is a new list; a null list stays null.
        /// </summary>
        public PromotionEmbedded CreateCopy() => new(PromotionItems?.Select(x => x.CreateCopy()).ToList());
    }
}

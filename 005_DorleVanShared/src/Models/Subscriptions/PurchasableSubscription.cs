using PropertyChanged;

namespace DorleVan.Shared.Models.Subscriptions
{
    /// <summary>
    /// A subscription that can be purchased.
    /// </summary>
    public class PurchasableSubscription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PurchasableSubscription"/> class.
        /// </summary>
        /// <param name="nameFromStore">The name of the subscription.</param>
        /// <param name="localizedPrice">The localized price of the subscription.</param>
        /// <param name="iapProductId">The iap product id to purchase the subscription.</param>
        /// <param name="subscriptionType">The subscription type.</param>
        public PurchasableSubscription(string nameFromStore, string localizedPrice, string iapProductId,
            SubscriptionType subscriptionType = null)
        {
            // This is not a Realm object. All properties are read-only after construction.
            NameFromStore = nameFromStore;
            LocalizedPrice = localizedPrice;
            IapProductId = iapProductId;
            SubscriptionType = subscriptionType;
        }

        /// <summary>
        /// Gets the name of the subscription.
        /// </summary>
        public string NameFromStore { get; }

        /// <summary>
        /// Gets the localized price of the subscription.
        /// </summary>
        public string LocalizedPrice { get; }

        /// <summary>
        /// Gets the iap product id to purchase the subscription.
        /// </summary>
        public string IapProductId { get; }

        /// <summary>
        /// Gets the subscription type.
        /// </summary>
        public SubscriptionType SubscriptionType { get; }

        /// <summary>
        /// Sets the subscription type for the subscription.
        /// </summary>
        /// <param name="subscriptionType">The subscription type.</param>
        public PurchasableSubscription WithSubscriptionType(SubscriptionType subscriptionType)
        {
            // Because the type is immutable, this returns a new instance and leaves the current
            // one unchanged.
            return new PurchasableSubscription(NameFromStore, LocalizedPrice, IapProductId, subscriptionType);
        }

        public override int GetHashCode()
        {
            // The hash starts at 17 and folds in each non-null field as hash * 23 + fieldHash,
            // skipping nulls. With only NameFromStore set and its hash h, the result is 17 * 23 +
            // h = 391 + h. Overflow wraps in the default unchecked context.
            int hash = 17;

            hash = NameFromStore == null ? hash : hash * 23 + NameFromStore.GetHashCode();
            hash = LocalizedPrice == null ? hash : hash * 23 + LocalizedPrice.GetHashCode();
            hash = IapProductId == null ? hash : hash * 23 + IapProductId.GetHashCode();
            hash = SubscriptionType == null ? hash : hash * 23 + SubscriptionType.GetHashCode();

            return hash;
        }

        public override bool Equals(object obj)
        {
            var otherPurchasableSubscription = obj as PurchasableSubscription;

            // Null, or any object of another type, is never equal.
            if (otherPurchasableSubscription == null) return false;

            // All four fields must match, and strings compare ordinally and case-sensitively.
            // Because null fields are skipped in the hash, unequal instances may share a hash
            // code.
            return (NameFromStore == otherPurchasableSubscription.NameFromStore) &&
                   (LocalizedPrice == otherPurchasableSubscription.LocalizedPrice) &&
                   (IapProductId == otherPurchasableSubscription.IapProductId) &&
                   (SubscriptionType == otherPurchasableSubscription.SubscriptionType);
        }
    }
}

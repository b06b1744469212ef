/*
 * Immutable description of a subscription offered by the store: its store name, its localized
 * price string, its in-app product id and an optional subscription type. A subscription type can
 * be attached after construction through WithSubscriptionType, which returns a new instance and
 * leaves the original unchanged. Equality and hashing both use all four values.
 */
namespace DorleVan.Models.Subscriptions
{
	public class PurchasableSubscription
	{
		public PurchasableSubscription(
			string nameFromStore,
			string localizedPrice,
			string
			iapProductId,
			SubscriptionType subscriptionType = null
		)
		{
			this.NameFromStore = nameFromStore;
			this.LocalizedPrice = localizedPrice;
			this.IapProductId = iapProductId;
			this.SubscriptionType = subscriptionType;
		}

		public string NameFromStore { get; }

		public string LocalizedPrice { get; }

		public string IapProductId { get; }

		public SubscriptionType SubscriptionType { get; }

		/// <summary>
		/// Copies the three store values and replaces only the subscription type, so an offer read
		/// from the store can be paired with a type later.
		/// </summary>
		public PurchasableSubscription WithSubscriptionType(
			SubscriptionType subscriptionType
		)
			=> new PurchasableSubscription(
				nameFromStore: this.NameFromStore,
				localizedPrice: this.LocalizedPrice,
				iapProductId: this.IapProductId,
				subscriptionType: subscriptionType
			);


		public override int GetHashCode()
		{
			// Each null value leaves the hash unchanged; with only IapProductId set the result is
			// 17 * 23 + IapProductId.GetHashCode().
			int hash = 17;

			hash = this.NameFromStore == null ? hash : hash * 23 + this.NameFromStore.GetHashCode();
			hash = this.LocalizedPrice == null ? hash : hash * 23 + this.LocalizedPrice.GetHashCode();
			hash = this.IapProductId == null ? hash : hash * 23 + this.IapProductId.GetHashCode();
			hash = this.SubscriptionType == null ? hash : hash * 23 + this.SubscriptionType.GetHashCode();

			return hash;
		}

		public override bool Equals(object obj)
		{
			// The three strings are compared by value through string ==; SubscriptionType is
			// compared with its own == operator.
			return obj is PurchasableSubscription comparable &&
				this.NameFromStore == comparable.NameFromStore &&
				this.LocalizedPrice == comparable.LocalizedPrice &&
				this.IapProductId == comparable.IapProductId &&
				this.SubscriptionType == comparable.SubscriptionType
			;
		}
	}
}

/*
 * Models a purchased subscription that Realm stores by Id and that is filled from snake_case JSON
 * keys. A second class wraps a list of these under a "subscriptions" key. The linked
 * SubscriptionType is not persisted, so callers assign it after loading. The display properties
 * read their values through that link.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using System;
using System.Collections.Generic;

namespace DorleVan.Models.Subscriptions
{
	[Preserve(AllMembers = true)]
	public sealed class PurchasedSubscription : RealmObject, ICanBeCopied<PurchasedSubscription>
	{
		[Preserve]
		public PurchasedSubscription() { }

		public PurchasedSubscription(long id = 0, long subscriptionTypeId = 0, long profileId = 0)
		{
			Id = id;
			SubscriptionTypeId = subscriptionTypeId;
			ProfileId = profileId;
		}

		[PrimaryKey]
		[JsonProperty("id")]
		[DoNotNotify]
		public long Id { get; private set; }

		[JsonProperty("subscription_type_id")]
		[DoNotNotify]
		public long SubscriptionTypeId { get; private set; }

		[JsonProperty("profile_id")]
		[DoNotNotify]
		public long ProfileId { get; set; }

		[JsonProperty("cancelled")]
		[DoNotNotify]
		public bool IsCancelled { get; private set; }

		[JsonProperty("from")]
		[DoNotNotify]
		public DateTimeOffset DateFrom { get; private set; }
		
		[JsonProperty("to")]
		[DoNotNotify]
		public DateTimeOffset DateTo { get; private set; }

		/// <summary>
		/// From outside this can only be written. While it is unset, Title and IapProductId return
		/// null and Position returns 0.
		/// </summary>
		[Ignored]
		public SubscriptionType SubscriptionType { private get; set; }

		public string Title => SubscriptionType?.Title;
		public string IapProductId => SubscriptionType?.IapProductId;
		/// <summary>
		/// Gives a two-digit day, a two-digit month and a four-digit year, separated by dots.
		/// </summary>
		public string DateToAsString => DateTo.ToString("dd.MM.yyyy");
		public int Position => SubscriptionType?.Position ?? 0;
        public PurchasedSubscription CreateCopy()
        {
			// The object initializer can use the private setters because it runs inside the class.
			// SubscriptionType is copied through its own CreateCopy rather than shared with the
			// original.
			return new PurchasedSubscription
			{
				Id = Id,
				SubscriptionTypeId = SubscriptionTypeId,
				ProfileId = ProfileId,
				IsCancelled = IsCancelled,
				DateFrom = DateFrom,
				DateTo = DateTo,
				SubscriptionType = SubscriptionType?.CreateCopy()
			};
        }

		public override int GetHashCode()
		{
			return (Id, SubscriptionTypeId, ProfileId, IsCancelled, DateFrom, DateTo, SubscriptionType).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// SubscriptionType takes part in this comparison through its own Equals, which also
			// compares category ids.
			return obj is PurchasedSubscription s &&
					(Id, SubscriptionTypeId, ProfileId, IsCancelled, DateFrom, DateTo, SubscriptionType).Equals((s.Id, s.SubscriptionTypeId, s.ProfileId, s.IsCancelled, s.DateFrom, s.DateTo, s.SubscriptionType));
		}
	}

	public sealed class PurchasedSubscriptionsContainer
	{
		public PurchasedSubscriptionsContainer(IList<PurchasedSubscription> subscriptions)
		{
			Subscriptions = subscriptions;
		}

		[JsonProperty("subscriptions")]
		public IList<PurchasedSubscription> Subscriptions { get; private set; }
    }
}

using System;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Subscriptions
{
    /// <summary>
    /// A subscription that a profile has purchased and that is available on this device.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class PurchasedSubscription : RealmObject, ICanBeCopied<PurchasedSubscription>
    {
        /// <summary>
        /// Used by Realm and Json.NET. JSON fills the private setters through the JsonProperty
        /// attributes.
        /// </summary>
        [Preserve]
        public PurchasedSubscription() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PurchasedSubscription"/> class.
        /// </summary>
        /// <param name="id">Id of the purchased subscription.</param>
        /// <param name="subscriptionTypeId">Id of the subscription type.</param>
        /// <param name="profileId">Id of the profile that purchased the subscription.</param>
        public PurchasedSubscription(long id = default(long), long subscriptionTypeId = default(long), long profileId = default(long))
        {
            // IsCancelled stays false, both dates stay DateTimeOffset.MinValue and
            // SubscriptionType stays null. Until a type is assigned, Title and IapProductId read
            // null and Position reads 0.
            Id = id;
            SubscriptionTypeId = subscriptionTypeId;
            ProfileId = profileId;
        }

        /// <summary>
        /// Gets the id of the purchased subscription.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public long Id { get; private set; }

        /// <summary>
        /// Gets the id of the subscription type.
        /// </summary>
        [JsonProperty(PropertyName = "subscription_type_id")]
        public long SubscriptionTypeId { get; private set; }

        /// <summary>
        /// Gets the id of the profile that purchased the subscription.
        /// </summary>
        [JsonProperty(PropertyName = "profile_id")]
        public long ProfileId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the subscription has been cancelled.
        /// </summary>
        [JsonProperty(PropertyName = "cancelled")]
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Gets the date the subscription starts.
        /// </summary>
        [JsonProperty(PropertyName = "from")]

        public DateTimeOffset DateFrom { get; private set; }

        /// <summary>
        /// Gets the date the subscription expires.
        /// </summary>
        [JsonProperty(PropertyName = "to")]
        public DateTimeOffset DateTo { get; private set; }

        /// <summary>
        /// Gets the subscription type.
        /// </summary>
        [Ignored]
        public SubscriptionType SubscriptionType { private get; set; }

        /// <summary>
        /// Gets the title of the subscription.
        /// </summary>
        public string Title => SubscriptionType?.Title;

        /// <summary>
        /// Gets the iap product id for the subscription.
        /// </summary>
        public string IapProductId => SubscriptionType?.IapProductId;

        /// <summary>
        /// Gets the date the subscription expires as a formatted string.
        /// </summary>
        public string DateToAsString => DateTo.ToString("dd.MM.yyyy");

        /// <summary>
        /// Gets the position of the subscription.
        /// </summary>
        public int Position => SubscriptionType?.Position ?? 0;

        /// <summary>
        /// Creates a copy of this purchased subscription.
        /// </summary>
        public PurchasedSubscription CreateCopy()
        {
            // The initializer can reach the private setters from inside the class.
            // SubscriptionType is marked Ignored and is not stored by Realm, so it is copied here
            // explicitly through its CreateCopy.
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
            // Must cover the same seven fields as Equals, including the unstored SubscriptionType.
            return (Id, SubscriptionTypeId, ProfileId, IsCancelled, DateFrom, DateTo, SubscriptionType).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is PurchasedSubscription o)
            {
                // An instance with a SubscriptionType attached never equals one without it, even
                // when every stored field matches. DateTimeOffset values compare by instant, so
                // the same moment at different offsets counts as equal.
                return (Id, SubscriptionTypeId, ProfileId, IsCancelled,
                    DateFrom, DateTo, SubscriptionType).Equals((o.Id, o.SubscriptionTypeId, o.ProfileId,
                    o.IsCancelled, o.DateFrom, o.DateTo, o.SubscriptionType));
            }

            return false;
        }
    }
}

using System.Collections.Generic;
using Realms;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace DorleVan.Shared.Models.Subscriptions
{
    /// <summary>
    /// A container that contains subscriptions a profile has.
    /// </summary>
    public sealed class PurchasedSubscriptionsContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PurchasedSubscriptionsContainer"/> class.
        /// </summary>
        /// <param name="subscriptions">The list of subscriptions.</param>
        public PurchasedSubscriptionsContainer(IList<PurchasedSubscription> subscriptions)
        {
            // Json.NET fills this class through this constructor, matching the parameter to the
            // "subscriptions" field. The list is kept as given rather than copied, and it may be
            // null.
            Subscriptions = subscriptions;
        }

        /// <summary>
        /// Gets or sets the list of purchased subscriptions.
        /// </summary>
        [JsonProperty(PropertyName = "subscriptions")]
        public IList<PurchasedSubscription> Subscriptions { get; private set; }
    }
}

/*
 * Reports a subscription restore as the subscriptions found plus an optional exception.
 */
using System;
using System.Collections.Generic;
using DorleVan.Shared.Models.Subscriptions;

namespace DorleVan.Shared.Models.Billing
{
    public sealed class RestoreResult
    {
        public RestoreResult(IList<PurchasedSubscription> subscriptions = null, Exception error = null)
        {
            // A null list becomes an empty one, so Subscriptions is never null.
            Subscriptions = subscriptions ?? new List<PurchasedSubscription>();
            Error = error;
        }

        public IList<PurchasedSubscription> Subscriptions { get; }

        public Exception Error { get; }

        /// <summary>
        /// Failure is judged by Error alone, even when subscriptions are present.
        /// </summary>
        public bool HasFailed => Error != null;
    }
}

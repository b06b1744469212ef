using System;
using System.Collections.Generic;
using System.Linq;
using DorleVan.Models.Subscriptions;

namespace DorleVan.Models.Billing
{
    /// <summary>
    /// Represents the result of a restore operation, sent from the API to the app.
    /// </summary>
    public sealed class RestoreResult
    {
        /// <summary>
        /// Both arguments are optional, so a default instance means success with no subscriptions.
        /// </summary>
        public RestoreResult(IList<PurchasedSubscription> subscriptions = null, Exception error = null)
        {
            // Substitutes an empty list for null so callers can enumerate without a null check.
            Subscriptions = subscriptions ?? new List<PurchasedSubscription>();
            Error = error;
        }

        /// <summary>
        /// The subscriptions that were detected and parsed on the API side.
        /// </summary>
        public IList<PurchasedSubscription> Subscriptions { get; }

        /// <summary>
        /// Error that may have occurred during the detection/validation.
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// Whether there was an error or not.
        /// </summary>
        public bool HasFailed
        {
            // Failure depends only on Error; a result can hold subscriptions and still report
            // failure.
            get => Error != null;
        }
    }
}

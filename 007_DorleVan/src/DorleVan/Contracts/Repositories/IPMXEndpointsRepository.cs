/*
 * Declares a disposable contract holding endpoint strings: a settable Base, read-only strings per
 * resource, and two methods that build an article or cover string from an id.
 */
using System;
using System.Reactive;
using DorleVan.Models.Settings;

namespace DorleVan.Contracts.Repositories
{
    public interface IPMXEndpointsRepository : IDisposable
    {
        bool IsInitialized { get; }

        /// <summary>
        /// Observable counterpart of IsInitialized, for callers that must wait for or react to
        /// initialization instead of reading the flag once.
        /// </summary>
        IObservable<bool> IsInitializedSignals { get; }

        /// <summary>
        /// The only property with a setter; every other endpoint string is read-only through this
        /// contract.
        /// </summary>
        string Base { get; set; }

        string ArticlesHost { get; }

        string Articles { get; }

        string Covers { get; }

        string CrashLogs { get; }

        string Login { get; }

        string Logout { get; }

        string Places { get; }

        string PlacesCheck { get; }

        string Promotions { get; }

        string PushTokens { get; }

        string Registration { get; }

        string SearchArticles { get; }

        string SearchCovers { get; }

        string SinglePurchaseReceipts { get; }

        string Stories { get; }

        string StorySections { get; }

        string SubscriptionReceipts { get; }

        string User { get; }

        string UserCovers { get; }

        string Vouchers { get; }

        /// <summary>
        /// Per-id endpoints are methods, not properties, because they depend on the id passed in.
        /// </summary>
        string Article(long articleId);

        string Cover(long editionId);

        void PersistEndpoints(TORDENIAEndpoints tordeniaEndpoints);
    }
}

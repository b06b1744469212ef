// Stand-in for Plugin.InAppBilling: a billing service that answers unpaid. Nothing is bought (a purchase ends as cancelled by the user) and nothing is owned, unless a test's own code completes purchases through CompletePurchase.
namespace Plugin.InAppBilling {
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseError { BillingUnavailable, UserCancelled, ItemUnavailable, DeveloperError, GeneralError }

    public class InAppBillingPurchaseException : Exception {
        public InAppBillingPurchaseException(PurchaseError error) : base($"In-app billing error: {error}") {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase {
        public string TransactionIdentifier { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string OriginalJson { get; set; }
        public string Signature { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    public interface IInAppBilling {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> FinalizePurchaseAsync(string transactionIdentifier);
    }

    public static class CrossInAppBilling {
        static readonly Lazy<InAppBillingImplementation> implementation = new(() => new InAppBillingImplementation());

        public static IInAppBilling Current => implementation.Value;
    }

    public class InAppBillingImplementation : IInAppBilling {
        readonly List<(ItemType itemType, InAppBillingPurchase purchase)> purchases = new();

        /// <summary>
        /// Test hook, set by nothing in the app: when set, PurchaseAsync asks it for the completed
        /// purchase instead of ending as cancelled by the user.
        /// </summary>
        public Func<string, ItemType, InAppBillingPurchase> CompletePurchase { get; set; }

        /// <summary>
        /// Products with a known name and price, added by a test's own code.
        /// </summary>
        public List<InAppBillingProduct> Products { get; } = new();

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Every product the app asks for is on sale (as set up in the store's console); one not in
        /// Products is named by its id, at a price the stand-in does not know.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult<IEnumerable<InAppBillingProduct>>(productIds
                .Select(id => Products.FirstOrDefault(x => x.ProductId == id) ?? new InAppBillingProduct { ProductId = id, Name = id, LocalizedPrice = "?" })
                .ToList());

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) {
            lock(purchases)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.Where(x => x.itemType == itemType).Select(x => x.purchase).ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) {
            var purchase = CompletePurchase?.Invoke(productId, itemType)
                ?? throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
            lock(purchases)
                purchases.Add((itemType, purchase));
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// Acknowledges an owned purchase; false when no purchase has that transaction.
        /// </summary>
        public Task<bool> FinalizePurchaseAsync(string transactionIdentifier) {
            lock(purchases) {
                var purchase = purchases.Select(x => x.purchase).FirstOrDefault(x => x.TransactionIdentifier == transactionIdentifier);
                if(purchase != null)
                    purchase.IsAcknowledged = true;
                return Task.FromResult(purchase != null);
            }
        }
    }
}

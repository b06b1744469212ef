// Stand-in for Plugin.StoreReview: there is no app store here, so a review request and opening the store page hand the store page to the platform (ShowReviewPage) and complete at once.
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview.Abstractions {
    public interface IStoreReview {
        void OpenStoreReviewPage(string appId);
        Task RequestReview(bool testMode);
    }
}

namespace Plugin.StoreReview {
    public static class CrossStoreReview {
        static readonly Lazy<IStoreReview> implementation = new(() => new StoreReviewImplementation());

        public static IStoreReview Current => implementation.Value;
    }

    public class StoreReviewImplementation : IStoreReview {
        /// <summary>
        /// Set by the platform: shows the store's review page of an app (null: of this app). Unset, nothing shows.
        /// </summary>
        public static Action<string> ShowReviewPage { get; set; }

        public void OpenStoreReviewPage(string appId) => ShowReviewPage?.Invoke(appId);

        /// <summary>
        /// The store's review flow for this app, shown as its review page.
        /// </summary>
        public Task RequestReview(bool testMode) {
            ShowReviewPage?.Invoke(null);
            return Task.CompletedTask;
        }
    }
}

// Stand-in for Plugin.StoreReview: there is no app store here, so a review request and opening the store page show nothing and complete at once.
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
        public void OpenStoreReviewPage(string appId) {
        }

        public Task RequestReview(bool testMode) => Task.CompletedTask;
    }
}

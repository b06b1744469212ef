/*
 * Requests a store review once, on a screen activation where total app usage is above a configured
 * number of minutes, and then clears the user's ask-for-review flag. InitializeAsync first checks,
 * through ShouldInitializeAsync, that the review popup is enabled and the user flag is still set.
 * Only if both hold does it start watching the activator. OpenStoreReviewPageAsync is a separate
 * path that opens the store page directly and picks the app id by platform.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Sharing;
using ReactiveUI;
using Plugin.StoreReview;
using Plugin.StoreReview.Abstractions;

namespace DorleVan.Shared.Services.StoreReview
{
    public sealed class StoreReviewService : IStoreReviewService
    {
        private readonly DeviceInfo _deviceInfo;
        private readonly IStoreUrlProvider _storeUrlProvider;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        public StoreReviewService(DeviceInfo deviceInfo, IStoreUrlProvider storeUrlProvider,
            IAppSettingsRepository appSettingsRepository, IUserSettingsRepository userSettingsRepository)
        {
            _deviceInfo = deviceInfo;
            _storeUrlProvider = storeUrlProvider;
            _appSettingsRepository = appSettingsRepository;
            _userSettingsRepository = userSettingsRepository;
        }

        public Task InitializeAsync(ViewModelActivator mainActivator)
        {
            // The comparison is strictly greater. With a threshold of 30, 45 minutes passes but
            // exactly 30 does not, so the chain waits for a later activation.
            bool IsUsageTimeAboveThreshold(TimeSpan x) =>
                x.TotalMinutes > _appSettingsRepository.BrandingSettings.ReviewPopupTimeThreshold;

            IObservable<TimeSpan> GetAppUsageTime(Unit _) =>
                _userSettingsRepository.GetAppUsageTime();

            IObservable<Unit> DisableStoreReviewRequest(Unit _) =>
                _userSettingsRepository.SetShouldAskForStoreReview(false);

            async Task InitializeSingleTimeAsync()
            {
                var shouldInitialize = await ShouldInitializeAsync();
                if (!shouldInitialize)
                {
                    return;
                }

                // Each activation reads the usage time, and activations under the threshold are
                // dropped. FirstAsync ends the chain after the first review request and flag
                // reset, so the returned task stays pending until then. Failures are handed to
                // CatchAndLogException.
                await mainActivator.Activated
                    .SelectMany(GetAppUsageTime)
                    .Where(IsUsageTimeAboveThreshold)
                    .SelectMany(_ => CrossStoreReview.Current.RequestReview(false).ToObservable())
                    .SelectMany(DisableStoreReviewRequest)
                    .FirstAsync()
                    .CatchAndLogException();
            }

            return InitializeSingleTimeAsync();
        }

        /// <summary>
        /// Indicates whether we should request store review.
        /// If true, we request store review next time app is displayed.
        /// </summary>
        private Task<bool> ShouldInitializeAsync()
        {
            // The first part waits until ProfileSettings is non-null and then takes the current
            // IsReviewPopupEnabled value. The second takes the first stored ask-for-review flag.
            // CombineLatestAsAnd joins the two into the bool the task yields.
            return ObservableExtension
                .CombineLatestAsAnd(
                    _appSettingsRepository
                        .WhenAnyValue(
                            x => x.BrandingSettings.IsReviewPopupEnabled,
                            x => x.ProfileSettings,
                            Tuple.Create)
                        .Where(x => x.Item2 is not null)
                        .Select(x => x.Item1)
                        .FirstAsync(),
                    _userSettingsRepository.ShouldAskForStoreReview()
                        .FirstAsync())
                .ToTask();
        }

        /// <summary>
        /// Presents application's store review page.
        /// </summary>
        public async Task OpenStoreReviewPageAsync()
        {
            var store = CrossStoreReview.Current;
            var appId = await GetReviewPageAppId();
            store.OpenStoreReviewPage(appId);
        }

        private Task<string> GetReviewPageAppId()
        {
            // The platform string is compared with "ios" case-sensitively. iOS uses the App Store
            // track id fetched from the URL provider, and every other platform uses the app
            // identifier directly.
            return _deviceInfo.Platform == "ios"
                ? _storeUrlProvider.GetAppstoreTrackId()
                    .ToTask()
                : Task.FromResult(_deviceInfo.AppIdentifier);
        }
    }
}

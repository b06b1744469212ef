/*
 * Asks the user for an in-app store review once app usage passes a configured time, and opens the
 * store review page on demand. InitializeAsync first checks, through ShouldInitializeAsync, that
 * the review popup is enabled once profile settings exist and that the user setting still allows
 * asking. Only then does it wait on main activations. After a review request it stores false in
 * that user setting, so later initializations skip the prompt. OpenStoreReviewPageAsync picks a
 * platform-specific app ID before opening the page.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Plugin.StoreReview;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.StoreReview;
using DorleVan.Models.Device;
using ReactiveUI;

namespace DorleVan.Services.StoreReview
{
    public sealed class StoreReviewService : IStoreReviewService
    {
        private readonly DeviceInfo _deviceInfo;
        private readonly IStoreUrlProvider _storeUrlProvider;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;

        public StoreReviewService(DeviceInfo deviceInfo, 
            IStoreUrlProvider storeUrlProvider,
            IAppSettingsRepository appSettingsRepository, 
            IUserSettingsRepository userSettingsRepository)
        {
            _deviceInfo = deviceInfo;
            _storeUrlProvider = storeUrlProvider;
            _appSettingsRepository = appSettingsRepository;
            _userSettingsRepository = userSettingsRepository;
        }

        public async Task InitializeAsync(ViewModelActivator mainActivator)
        {
            if (await ShouldInitializeAsync())
            {
                // Each activation reads the usage time again, and activations at or below
                // ReviewPopupTimeThreshold are filtered out. FirstAsync therefore keeps the
                // returned task pending until an activation passes the check. For example, a
                // threshold of 30 waits for an activation with more than 30 minutes of usage.
                await mainActivator
                    .Activated
                    .SelectMany(_ => _userSettingsRepository.GetAppUsageTime())
                    .Where(x => x.TotalMinutes > _appSettingsRepository.BrandingSettings.ReviewPopupTimeThreshold)
                    .SelectMany(_ => CrossStoreReview.Current
                        .RequestReview(false)
                        .ToObservable())
                    .SelectMany(_ => _userSettingsRepository.SetShouldAskForStoreReview(false))
                    .FirstAsync()
                    .CatchAndLogException();
            }
        }

        /// <summary>
        /// WhenAnyValue re-emits when either property changes. The null filter waits until
        /// ProfileSettings is set, and FirstAsync takes the flag in effect at that moment.
        /// CombineLatestAsAnd then joins it with the first stored ask flag.
        /// </summary>
        private Task<bool> ShouldInitializeAsync()
            => _appSettingsRepository
                .WhenAnyValue(
                    x => x.BrandingSettings.IsReviewPopupEnabled,
                    x => x.ProfileSettings,
                    (isFeatureEnabled, profile) => Tuple.Create(isFeatureEnabled, profile))
                .Where(x => x.Item2 != null)
                .Select(x => x.Item1)
                .FirstAsync()
                .CombineLatestAsAnd(_userSettingsRepository.ShouldAskForStoreReview().FirstAsync())
                .ToTask();
    
        public async Task OpenStoreReviewPageAsync()
        {
            var storeReview = CrossStoreReview.Current;
            var appId = await GetReviewPageAppId();
            storeReview.OpenStoreReviewPage(appId);
        }

        /// <summary> On iOS we need ID of app from iTunes App Store. We can retrieve it from app store url.
        /// On android we only need app ID  </summary>
        private Task<string> GetReviewPageAppId()
            => _deviceInfo.Platform == "ios"
                ? _storeUrlProvider.GetAppstoreTrackId().ToTask()
                : Task.FromResult(_deviceInfo.AppIdentifier);
    }
}

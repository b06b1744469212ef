/*
 * A CompositionRoot for tests that run without Android. Its factory overrides make navigation a
 * partial NSubstitute substitute of NavigationServiceBase and route dialogs to
 * TestUserInteractionService. Accessibility and the store URL provider become plain substitutes,
 * and the branding stream is read from the build settings string passed to the constructor.
 * Navigation and Dialogs return the resolved services cast to their concrete types so that tests
 * can read what was navigated or shown. Those casts hold only because the matching create methods
 * return exactly those types.
 */
using System.Net.Http;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Migration;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.PushNotification;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.UI;
using NSubstitute;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.Android;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;

namespace DorleVan.Tests;

/// <summary>
/// What 006's AndroidCompositionRoute supplies, without Android: the device parts that the tests
/// watch (navigation, dialogs) are substitutes, the rest is 005's own or the stubs' code.
/// </summary>
public sealed class TestCompositionRoot(string buildSettings) : CompositionRoot
{
    public NavigationServiceBase Navigation => (NavigationServiceBase)ResolveNavigationService();

    public TestUserInteractionService Dialogs => (TestUserInteractionService)ResolveUserInteractionService();

    protected override IAccessibilityService CreateAccessibilityService() => Substitute.For<IAccessibilityService>();

    protected override IBillingService CreateBillingService() =>
        new UI.Android.Services.Billing.BillingService(_inAppBilling.Value, _tordeniaEndpointsService.Value);

    protected override IEncryptionService CreateEncryptionService()
    {
        var keyProvider = Substitute.For<IEncryptionKeyProvider>();
        // The lambda form makes GetKey compute the key on every call from the current RandomString
        // in the user settings, encoded as UTF-8.
        keyProvider.GetKey().Returns(_ => System.Text.Encoding.UTF8.GetBytes(_userSettingsRepository.Value.RandomString));
        return new EncryptionService(keyProvider);
    }

    protected override IFileService CreateFileService() => new FileService();

    /// <summary>
    /// ForPartsOf keeps NavigationServiceBase's own code running while NSubstitute records the
    /// calls made to its virtual members.
    /// </summary>
    protected override INavigationService CreateNavigationService() =>
        Substitute.ForPartsOf<NavigationServiceBase>(_emailService.Value, _lifecycleService.Value,
            _userInteractionService.Value, _schedulerService.Value.MainScheduler);

    protected override IMigrationService CreateMigrationService() =>
        new TestMigrationService(_fileService.Value, _appSettingsRepository.Value, _coversRepository.Value,
            _kioskFileCategoriesRepository.Value, _kioskFilesRepository.Value, _usersRepository.Value, _userSettingsRepository.Value);

    protected override HttpMessageHandler CreateHttpMessageHandler() => new HttpClientHandler();

    protected override IPushNotificationService CreatePushNotificationService() =>
        new PushNotificationService(CrossFirebase.ProjectId, _deviceInfo.Value.Platform, _tordeniaDataService.Value,
            _tordeniaEndpointsService.Value, _firebaseCloudMessaging.Value);

    protected override IStoreUrlProvider CreateStoreUrlProvider() => Substitute.For<IStoreUrlProvider>();

    protected override IUserInteractionService CreateUserInteractionService() =>
        new TestUserInteractionService(_schedulerService.Value.MainScheduler);

    /// <summary>
    /// Every call returns a new stream over the UTF-8 bytes of the build settings, so the settings
    /// can be read more than once.
    /// </summary>
    protected override Stream GetBrandingFileStream() => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(buildSettings));

    protected override IFirebaseAnalytics CreateFirebaseAnalytics() => new FirebaseAnalyticsImplementation();

    protected override IAnalyticsTracker CreateFirebaseAnalyticsTracker() =>
        new FirebaseAnalyticsTracker(_analyticsService.Value, _firebaseAnalytics.Value);

    protected override IFirebaseCloudMessaging CreateFirebaseCloudMessaging() => FirebaseCloudMessagingImplementation.Instance;

    protected override IFirebaseDynamicLinks CreateFirebaseDynamicLinks() => new FirebaseDynamicLinksImplementation();

    protected override DeviceInfo CreateDeviceInfo() => new TestDeviceInfo();

    sealed class TestDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The tuple assignments set the base's fields to fixed values: an English-locale Android
        /// device from "Test" on OS version 14, running app org.example.kiosk version 1.0.
        /// </summary>
        public TestDeviceInfo()
        {
            (_appIdentifier, _appVersion, _versionCode, _appName) = ("org.example.kiosk", "1.0", "1", "Kiosk");
            (_deviceLocale, _deviceManufacturer, _osVersion, _platform, _uuid) = ("en", "Test", "14", PlatformAndroid, "test-device");
        }

        public override string Orientation => OrientationPortrait;
        /// <summary>
        /// The reported DorleVan version is the app version, 1.0.
        /// </summary>
        public override string DorleVanVersion => _appVersion;
    }

    /// <summary>No older client left a token on this device.</summary>
    sealed class TestMigrationService(IFileService f, IAppSettingsRepository a, ICoversRepository c, IKioskFileCategoriesRepository kc,
        IKioskFilesRepository k, IUsersRepository u, IUserSettingsRepository s) : MigrationServiceBase(f, a, c, kc, k, u, s)
    {
        /// <summary>
        /// Getting the old client's token always throws, so the migration finds none, and removing
        /// it does nothing.
        /// </summary>
        protected override string GetAuthTokenFromOldClient() => throw new InvalidOperationException("No token of an older client");
        protected override void RemoveOldAuthToken() { }
    }
}

/// <summary>Dialogs answer with the button a test picks (cancel unless set); each one shown is kept.</summary>
public sealed class TestUserInteractionService(System.Reactive.Concurrency.IScheduler mainScheduler)
    : UserInteractionServiceBase(() => Shared.Translations.Current.Settings, mainScheduler)
{
    /// <summary>
    /// Each dialog is added under a lock on this list, so a test that clears or changes the list
    /// should lock it as well, as the analytics test does.
    /// </summary>
    public List<UserInfo> Shown { get; } = [];

    /// <summary>
    /// Every dialog gets -1 as its answer until a test assigns its own function.
    /// </summary>
    public Func<UserInfo, int> Answer { get; set; } = _ => -1;

    /// <summary>
    /// PromptTexts goes back with every prompt's result and stays null unless a test sets it.
    /// </summary>
    public string[] PromptTexts { get; set; }

    /// <summary>
    /// Dialogs and action sheets complete at once with the recorded answer.
    /// </summary>
    protected override Task<int> ShowAsDialogOnPlatformAsync(UserInfo userInfo) => Task.FromResult(Record(userInfo));

    protected override Task<int> ShowAsActionSheetOnPlatformAsync(UserInfo userInfo) => Task.FromResult(Record(userInfo));

    protected override Task<DialogPromptResult> ShowAsPromptOnPlatformAsync(UserInfo userInfo) =>
        Task.FromResult(new DialogPromptResult(Record(userInfo), PromptTexts));

    /// <summary>
    /// The dialog is stored before Answer runs, so it stays recorded even if a test's Answer
    /// function throws.
    /// </summary>
    int Record(UserInfo userInfo)
    {
        lock (Shown) Shown.Add(userInfo);
        return Answer(userInfo);
    }
}

/*
 * Android subclass of the shared composition root that supplies platform implementations through
 * the Create… overrides the base class calls. Most factories wrap construction in LoggedCreation
 * and read their dependencies through the .Value of fields declared in the base class. The held
 * Context serves system services, assets, the package name and the encryption key store. Before
 * handing out the messaging plugin's singleton, the cloud messaging factory registers a
 * notification channel on API 26 and later and gives its id to the plugin.
 */
using System.IO;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.Android;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using Plugin.InAppBilling;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Billing;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Migration;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.PushNotification;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.UI.Android.Services.Accessibility;
using DorleVan.UI.Android.Services.Billing;
using DorleVan.UI.Android.Services.Encryption;
using DorleVan.UI.Android.Services.Migration;
using DorleVan.UI.Android.Services.Navigation;
using DorleVan.UI.Android.Services.Sharing;
using DorleVan.UI.Android.Services.UserInteraction;
using Xamarin.Android.Net;

namespace DorleVan.UI.Android;

public sealed class AndroidCompositionRoute : CompositionRoot
{
    /// <summary>
    /// Context given at construction; every factory that needs system services, assets or the
    /// package name reads it.
    /// </summary>
    private readonly Context _context;

    public AndroidCompositionRoute(Context context)
    {
        _context = context;
    }

    protected override IAccessibilityService CreateAccessibilityService()
    {
        return LoggedCreation(() => new AccessibilityService(_context));
    }

    protected override IBillingService CreateBillingService()
    {
        return LoggedCreation(() => new BillingService(_inAppBilling.Value, _tordeniaEndpointsService.Value));
    }

    protected override INavigationService CreateNavigationService()
    {
        // The plugin's current-activity tracker is passed instead of a fixed activity, so the
        // service works with whichever activity is current when it acts.
        return LoggedCreation(() => new NavigationService(CrossCurrentActivity.Current, _emailService.Value,
            _lifecycleService.Value, _userInteractionService.Value, _schedulerService.Value.MainScheduler));
    }

    protected override IMigrationService CreateMigrationService()
    {
        return LoggedCreation(() => new MigrationService(_fileService.Value, _appSettingsRepository.Value,
            _coversRepository.Value, _kioskFileCategoriesRepository.Value, _kioskFilesRepository.Value,
            _usersRepository.Value, _userSettingsRepository.Value));
    }

    protected override HttpMessageHandler CreateHttpMessageHandler()
    {
        // UseProxy = true lets the platform handler send requests through the proxy configured on
        // the device.
        return new AndroidMessageHandler {UseProxy = true};
    }

    protected override IEncryptionService CreateEncryptionService()
    {
        // The user settings repository is resolved here because its RandomString is an argument of
        // the key provider, together with the context and the store name.
        return LoggedCreation(() =>
            new EncryptionService(new EncryptionKeyProvider(_context, "DorleVan_secureStore", _userSettingsRepository.Value.RandomString)));
    }

    protected override IFileService CreateFileService()
    {
        return LoggedCreation(() => new Shared.Services.File.FileService());
    }

    protected override DeviceInfo CreateDeviceInfo()
    {
        // Built directly, without LoggedCreation, unlike most factories here.
        return new AndroidDeviceInfo(_context);
    }

    protected override IFirebaseAnalytics CreateFirebaseAnalytics()
    {
        return LoggedCreation(() => new FirebaseAnalyticsImplementation());
    }

    protected override IAnalyticsTracker CreateFirebaseAnalyticsTracker()
    {
        return LoggedCreation(() => new Shared.Services.Analytics.FirebaseAnalyticsTracker(_analyticsService.Value,
            _firebaseAnalytics.Value));
    }

    protected override IFirebaseCloudMessaging CreateFirebaseCloudMessaging()
    {
        return LoggedCreation(() =>
        {
            // Runs before the singleton is returned so that ChannelId is already set when the
            // plugin posts notifications.
            CreateNotificationChannelIfNeeded();
            return FirebaseCloudMessagingImplementation.Instance;
        });
    }

    private void CreateNotificationChannelIfNeeded()
    {
        // Notification channels exist from API level 26; on older versions no channel is created
        // and ChannelId is left untouched.
        if ((int) Build.VERSION.SdkInt >= 26)
        {
            CreateNotificationChannel();
        }
    }

    private void CreateNotificationChannel()
    {
        // Example: package x.y gives the channel id x.y.general.
        var channelId = _context.PackageName + ".general";
        var notificationManager = (NotificationManager) _context.GetSystemService(Context.NotificationService)!;
        var channel = new NotificationChannel(channelId, "General", NotificationImportance.Default);
        // Creating a channel whose id already exists adds no second channel, so calling this again
        // is harmless.
        notificationManager.CreateNotificationChannel(channel);

        FirebaseCloudMessagingImplementation.ChannelId = channelId;
    }

    protected override IFirebaseDynamicLinks CreateFirebaseDynamicLinks()
    {
        return LoggedCreation(() => new FirebaseDynamicLinksImplementation());
    }

    protected override Stream GetBrandingFileStream()
    {
        // AssetManager.Open throws if build_settings.json is absent from the assets; the caller
        // owns the returned stream.
        return _context.Assets!.Open("build_settings.json");
    }

    protected override IPushNotificationService CreatePushNotificationService()
    {
        // Combines the Firebase project id, the device platform, the data and endpoint services
        // and the cloud messaging instance.
        return LoggedCreation(() => new PushNotificationService(CrossFirebase.ProjectId, _deviceInfo.Value.Platform, _tordeniaDataService.Value,
            _tordeniaEndpointsService.Value, _firebaseCloudMessaging.Value));
    }

    protected override IStoreUrlProvider CreateStoreUrlProvider()
    {
        return LoggedCreation(() => new StoreUrlProvider(_deviceInfo.Value));
    }

    protected override IUserInteractionService CreateUserInteractionService()
    {
        return LoggedCreation(() =>
            new UserInteractionService(() => Shared.Translations.Current.Settings, CrossCurrentActivity.Current,
                _schedulerService.Value.MainScheduler));
    }

    protected override IInAppBilling CreateInAppBilling()
    {
        // Returns the plugin's shared instance rather than a new object.
        return LoggedCreation(() => CrossInAppBilling.Current);
    }
}

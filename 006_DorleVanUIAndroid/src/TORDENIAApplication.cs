/*
 * Android Application that sets up app-wide services when the process starts and tracks foreground
 * and background state. OnCreate builds the embedded MAUI app with custom effects and handlers and
 * registers itself for activity lifecycle callbacks. It then initializes image loading, MAUI
 * platform support, file paths and logging, Firebase, the composition root with its Splat
 * registrations, resource dictionaries, crash logging and analytics. The lifecycle callbacks keep
 * CrossCurrentActivity pointing at the latest created, started or resumed activity and report
 * destroyed activities to the lifecycle service. They also count started activities so that
 * service hears when the count moves from 0 to 1 and back to 0.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using FFImageLoading;
using FFImageLoading.Config;
using Genesis.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Embedding;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using DorleVan.Shared;
using DorleVan.Shared.Controls;
using static DorleVan.Shared.Effects.ViewEffects;
using DorleVan.Shared.Handlers;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Utils;
using DorleVan.UI.Android.Renderers;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.Utility;
using DorleVan.Utility.Logging;
using Splat;
using Plugin.CurrentActivity;
using Plugin.Firebase.Android;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.CloudMessaging;
using WebView = Microsoft.Maui.Controls.WebView;
using Controls = Microsoft.Maui.Controls;

namespace DorleVan.UI.Android
{
    [global::Android.App.Application]
    public class TORDENIAApplication : global::Android.App.Application, global::Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Creates a MAUI context for embedding into the given activity from the static app built
        /// in OnCreate, so it can only work after OnCreate has run.
        /// </summary>
        public static IMauiContext MauiContext(global::Android.App.Activity activity)
		    => _mauiApp.CreateEmbeddedWindowContext(activity);

        /// <summary>
        /// Constructor taking a JNI handle and ownership, which the runtime uses to create the
        /// application object.
        /// </summary>
        public TORDENIAApplication( nint handle, global::Android.Runtime.JniHandleOwnership transfer ) : base( handle, transfer )
        {
        }

        private static string _packageName;
        /// <summary>
        /// Static so the static MauiContext method can reach the app built in OnCreate.
        /// </summary>
        private static MauiApp _mauiApp;
        /// <summary>
        /// Resolved in OnCreate; used by the destroyed, started and stopped callbacks.
        /// </summary>
        private ILifecycleService _lifecycleService;
        /// <summary>
        /// Started activities minus stopped ones; 0 means no activity is visible.
        /// </summary>
        private int _startedActivityCount = 0;

        public override void OnCreate()
        {
            base.OnCreate();

            _packageName = PackageName;

            _mauiApp = CreateMauiApp();
            // Registration happens early in OnCreate, before the lifecycle service is resolved
            // further down.
            RegisterActivityLifecycleCallbacks(this);

            InitializeImageService();

            Microsoft.Maui.ApplicationModel.Platform.Init(this);

            // Passing null to GetExternalFilesDir gives the root of the app's external files
            // directory; a trailing slash is appended.
            FilePaths.Initialize($"{Context.GetExternalFilesDir( null )}/");
            LogOutputService.Initialize();

            CrossFirebase.Initialize(ApplicationContext);
            FirebaseAnalyticsImplementation.Initialize(ApplicationContext);
            FirebaseCloudMessagingImplementation.Initialize();
            FirebaseCloudMessagingImplementation.ExportDeliveryMetricsToBigQuery(true);

            // The composition root supplies the lifecycle service and is then registered into
            // Splat's mutable locator, which is where Locator.Current.GetService in the view base
            // classes resolves from.
            var compositionRoute = new AndroidCompositionRoute(this);
            _lifecycleService = compositionRoute.ResolveLifecycleService();

            var registrar = new SplatRegistrar();
            registrar.Register(Locator.CurrentMutable, compositionRoute);

            // Stores the display density scale factor, read from the application resources, for
            // building CDN URLs.
            CdnUrlBuilder.Density = Resources.DisplayMetrics.Density;

            InitResourceDictionaries();
            InitializeCrashLogger();
            InitializeAnalyticsEvents(compositionRoute);
        }

        /// <summary>
        /// Each closed TreeMenuView type, one per category type, is registered with its own handler
        /// entry.
        /// </summary>
        private static MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp(
                builder =>
                {
                    builder.ConfigureEffects(
                        x =>
                        {
                            x.Add<SelectableBackgroundEffect, Effects.SelectableBackgroundEffect>();
                            x.Add<ShadowEffect, Effects.ShadowEffect>();
                        });

                    builder.ConfigureMauiHandlers(
                        x =>
                        {
                            x.AddHandler<TouchObservableView, TouchObservableViewRenderer>();

                            x.AddHandler<TreeMenuView<ArticleCategory, long>, TreeMenuViewRenderer<ArticleCategory, long>>();
                            x.AddHandler<TreeMenuView<CoverCategory, long>, TreeMenuViewRenderer<CoverCategory, long>>();
                            x.AddHandler<TreeMenuView<KioskFileCategory, long>, TreeMenuViewRenderer<KioskFileCategory, long>>();

                            x.AddHandler<WebViewPro, WebViewProHandler>();
                            x.AddHandler<NestedWebViewPro, NestedWebViewProHandler>();

                            x.AddHandler<MaterialEntry, MaterialEntryHandler>();
                        });
                });
        }

        /// <summary>
        /// Image loading gets bitmap optimizations and its own HttpClient instance.
        /// </summary>
        private static void InitializeImageService()
        {
            ImageService.Instance.Initialize(
                new Configuration
                {
                    BitmapOptimizations = true,
                    HttpClient = new System.Net.Http.HttpClient()
                });
        }

        private static void InitResourceDictionaries()
        {
            ColorsDictionary.InitStaticInstance();
            StylesDictionary.InitStaticInstance();
        }

        /// <summary>
        /// Started without awaiting, so OnCreate continues while the crash log folder under the
        /// internal files directory is set up.
        /// </summary>
        private static void InitializeCrashLogger()
        {
            CrashLogger.InitializeAsync($"{Context.FilesDir}/crashlogs/")
                .Ignore();
        }

        /// <summary>
        /// Analytics gets the profile id and device info once. The subscriptions then copy every
        /// emitted auth token and Wi-Fi state into the static AnalyticsEvents fields.
        /// </summary>
        private static void InitializeAnalyticsEvents(CompositionRoot compositionRoot)
        {
            AnalyticsEvents.Initialize(compositionRoot.ResolveAppSettingsRepository().BuildSettings.ProfileId,
                compositionRoot.ResolveDeviceInfo());

            compositionRoot.ResolveUsersRepository().GetCurrentAuthToken()
                .SubscribeSafe(x => AnalyticsEvents.AuthToken = x);

            compositionRoot.ResolveNetworkStateService().IsConnectedToWifi()
                .SubscribeSafe(x => AnalyticsEvents.IsConnectedToWifi = x);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Removes the callbacks registered in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }

		public void OnActivityCreated(global::Android.App.Activity activity, global::Android.OS.Bundle savedInstanceState)
			=> CrossCurrentActivity.Current.Activity = activity;

		/// <summary>
		/// Reports the destroyed activity's view identifier to the lifecycle service.
		/// </summary>
		public void OnActivityDestroyed(global::Android.App.Activity activity)
			=> _lifecycleService.DidCloseView(activity.GetViewIdentifier());

		public void OnActivityPaused(global::Android.App.Activity activity)
		{
		}

		public void OnActivityResumed(global::Android.App.Activity activity)
			=> CrossCurrentActivity.Current.Activity = activity;

		public void OnActivitySaveInstanceState(global::Android.App.Activity activity, global::Android.OS.Bundle outState)
		{
		}

		/// <summary>
		/// The check comes before the increment. Trace: A starts (0 to 1, WillEnterForeground), B
		/// starts (2), A stops (1, no call), B stops (0, DidEnterBackground).
		/// </summary>
		public void OnActivityStarted(global::Android.App.Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
			if (_startedActivityCount == 0)
			{
				_lifecycleService.WillEnterForeground();
			}

			_startedActivityCount++;
		}

		public void OnActivityStopped(global::Android.App.Activity activity)
		{
			// The decrement comes before the check, so the background call fires when the last
			// started activity stops.
			_startedActivityCount--;
			if (_startedActivityCount == 0)
			{
				_lifecycleService.DidEnterBackground();
			}
		}
    }
}

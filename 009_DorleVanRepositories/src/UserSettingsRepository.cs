/*
 * Keeps one user-settings record in a Realm database and exposes each setting as an observable
 * read and a deferred write. The constructor loads or creates the record, then starts a live copy
 * of it, makes sure a random identifier string is stored, and starts usage-time tracking, in that
 * order. Some getters follow the live copy and emit on every change, while others read the record
 * once per subscription. Writes fetch the record, change it in a write transaction, commit and
 * refresh. Their deferred forms run only when subscribed, on the realm scheduler.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Models.Settings;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Repositories
{
    public sealed class UserSettingsRepository : ReactiveObject, IUserSettingsRepository, IDisposable
    {
        /// <summary>
        /// Holds the subscription behind CurrentUserSettings, which Dispose releases.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly RealmProvider _realmProvider;
        private readonly ILifecycleService _lifecycleService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        /// <summary>
        /// Used three ways: the live query subscribes on it, deferred writes run on it, and its
        /// clock supplies the timestamps for usage time.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        /// <summary>
        /// Each emission makes the usage-time pipeline treat the moment like a move to the
        /// background, so it adds the elapsed time and persists the total.
        /// </summary>
        private readonly ISubject<Unit> _persistAppUsageTimeSignals;

        /// <summary>
        /// Holds a detached copy of the stored record, so readers on any thread never touch the
        /// managed object. It is replaced whenever the Realm query reports a change, and the
        /// WhenAnyValue-based getters read from it.
        /// </summary>
        [ObservableAsProperty(ReadOnly = true)]
        private UserSettings CurrentUserSettings { get; }

        public string RandomString { get; private set; }

        public UserSettingsRepository(RealmProvider realmProvider, ILifecycleService lifecycleService, 
            IAppSettingsRepository appSettingsRepository, IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();

            _realmProvider = realmProvider;
            _lifecycleService = lifecycleService;
            _appSettingsRepository = appSettingsRepository;
            _realmScheduler = realmScheduler;

            _persistAppUsageTimeSignals = new Subject<Unit>();

            // GetUserSettings runs first so that a record exists before the live property, the
            // random string step and usage tracking use it.
            var initial = GetUserSettings();
            InitCurrentUserSettingsProperty(initial);

            PersistRandomStringIfNeeded(initial);

            HandleAutomaticAppUsageTimePersistence(initial);
        }

        private void InitCurrentUserSettingsProperty(UserSettings initial)
        {
            // Defer obtains the realm only at subscription, which SubscribeOn places on the realm
            // scheduler. Each change notification becomes a copy of the first record, or null when
            // there is none. The getters skip that null with WhereNotNull.
            Observable.Defer(() => _realmProvider()
                    .All<UserSettings>()
                    .AsObservable()
                    .Select(x => x.FirstOrDefault()?.CreateCopy()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this,
                    x => x.CurrentUserSettings,
                    initial.CreateCopy())
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Returns the first stored record, or creates and commits one with defaults when the table
        /// is empty, so callers always work on that first record. A new record gets StorageLimit
        /// int.MaxValue and shows the analytics opt-in dialog only when the build settings enable
        /// analytics.
        /// </summary>
        private UserSettings GetUserSettings()
        {
            var realm = _realmProvider();
            var query = realm.All<UserSettings>();

            if (query.Any())
            {
                return query.First();
            }

            using (var transaction = realm.BeginWrite())
            {
                var obj = new UserSettings
                {
                    StorageLimit = int.MaxValue,
                    ShouldAskForStorageLimitVerification = true,
                    ShouldAskForStoreReview = true,

                    ShouldShowAnalyticsOptInDialog = _appSettingsRepository.BuildSettings.IsAnalyticsEnabled,

                    ShouldShowHelpForReaderNavigation = true,
                    ShouldShowHelpForReaderTapImage = true,
                    ShouldShowHelpForReaderPageJumpUndo = true,
                    ShouldShowHelpForRemoveEdition = true,
                };

                realm.Add(obj);

                transaction.Commit();

                // Runs only for a newly created record and after Commit, so the write transaction
                // that SetValue opens for each branding value starts after this one has closed.
                InitInitialReaderHotzoneHighlightingEnabledSetting();

                return obj;
            }
        }

        private void InitInitialReaderHotzoneHighlightingEnabledSetting()
        {
            // WhenAnyValue emits the current branding value at once and then each later change.
            // Each value is written to ShouldShowHotzones through SetValue on the emitting thread.
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsReaderHotzoneHighlightingEnabled)
                .SubscribeSafe(x => SetValue(s => s.ShouldShowHotzones = x));
        }

        private void PersistRandomStringIfNeeded(UserSettings userSettings)
        {
            // An empty or missing value gets a new GUID in "n" format, which is 32 hex digits
            // without hyphens. An existing value is never replaced.
            if (string.IsNullOrEmpty(userSettings.RandomString))
            {
                _realmProvider().Write(() => userSettings.RandomString = Guid.NewGuid().ToString("n"));
            }

            // The property mirrors the stored value, whether it was just written or already
            // present.
            RandomString = userSettings.RandomString;
        }

        /// <summary>
        /// Automatic app usage time persistence - the accumulated usage time is stored whenever
        /// the app goes to the background or a persist signal is emitted.
        /// </summary>
        private void HandleAutomaticAppUsageTimePersistence(UserSettings userSettings)
        {
            // The state is (last event was background, timestamp in ms, accumulated ms). It is
            // seeded with false, the current time and the stored total. ToTrue makes persist
            // signals count as background events, and only states flagged true are written.
            _lifecycleService.IsInBackground
                .Merge(_persistAppUsageTimeSignals.ToTrue())
                .Scan((false, _realmScheduler.Now.ToUnixTimeMilliseconds(), userSettings.AppUsageTime), ReduceToAppUsageTime)
                .Where(x => x.Item1)
                .SelectMany(x => SetValue(y => y.AppUsageTime = x.Item3))
                .Subscribe();
        }

        /// <summary>
        /// Adds the time since the previous event only when the new event is a background one.
        /// Example: from (false, 1000, 5000), a background event at 61000 gives (true, 61000,
        /// 65000), which is persisted. A foreground event at 70000 then gives (false, 70000,
        /// 65000).
        /// </summary>
        private (bool, long, long) ReduceToAppUsageTime(
            (bool, long, long) previous, 
            bool isInBackground)
        {
            var now = _realmScheduler.Now.ToUnixTimeMilliseconds();
            var usageTime = isInBackground
                ? previous.Item3 + (now - previous.Item2) 
                : previous.Item3;
            
            return (isInBackground, now, usageTime);
        }

        /// <summary>
        /// Defer reads the record at each subscription on the subscriber's thread, then emits that
        /// single value and completes. The other one-shot getters in this class work the same way.
        /// </summary>
        public IObservable<int> GetMigrationVersion()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().MigrationVersion));
        }

        public IObservable<int> GetWebTextZoom()
        {
            // Follows the live copy. DistinctUntilChanged drops the re-emissions that changes to
            // other settings cause.
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.WebTextZoom)
                .DistinctUntilChanged();
        }

        public IObservable<TimeSpan> GetAppUsageTime()
        {
            // The signal is sent when the method is called, not at subscription. The pipeline
            // calls SetValue synchronously, so the accumulated time is committed before OnNext
            // returns and the deferred read includes it. This also resets the pipeline's
            // timestamp.
            _persistAppUsageTimeSignals.OnNext(Unit.Default);

            return Observable.Defer(() => Observable.Return(TimeSpan.FromMilliseconds(GetUserSettings().AppUsageTime)));
        }

        public IObservable<bool> IsAnalyticsEnabled()
        {
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.IsAnalyticsEnabled)
                .DistinctUntilChanged();
        }

        public IObservable<bool> ShouldShowAnalyticsOptInDialog()
        {
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.ShouldShowAnalyticsOptInDialog)
                .DistinctUntilChanged();
        }

        public IObservable<bool> ShouldDownloadOnlyViaWifi()
        {
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.ShouldDownloadOnlyViaWifi)
                .DistinctUntilChanged();
        }

        /// <summary>
        /// Reads once per subscription, so later changes, including the ones mirrored from branding
        /// settings, reach only new subscribers.
        /// </summary>
        public IObservable<bool> ShouldShowHotzones()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().ShouldShowHotzones));
        }

        public IObservable<bool> IsReaderBackgroundWhite()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().IsReaderBackgroundWhite));
        }

        public IObservable<bool> IsDarkModeEnabled()
        {
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.IsDarkModeEnabled)
                .DistinctUntilChanged();
        }

        public IObservable<int> GetStorageLimit()
        {
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.StorageLimit)
                .DistinctUntilChanged();
        }

        public IObservable<bool> ShouldAskForStorageLimitVerification()
        {
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.ShouldAskForStorageLimitVerification)
                .DistinctUntilChanged();
        }

        public IObservable<bool> ShouldAskForStoreReview()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().ShouldAskForStoreReview));
        }

        public IObservable<bool> ShouldShowHelpForReaderNavigation()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForReaderNavigation));
        }

        public IObservable<bool> ShouldShowHelpForReaderTapImage()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForReaderTapImage));
        }

        public IObservable<bool> ShouldShowHelpForReaderPageJumpUndo()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForReaderPageJumpUndo));
        }

        public IObservable<bool> ShouldShowHelpForRemoveEdition()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForRemoveEdition));
        }

        public IObservable<string> GetAppStoreUrl()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().AppStoreUrl));
        }

        public IObservable<string> GetContentLanguage()
        {
            // CombineLatest emits nothing until both the live copy and the profile's content
            // languages have produced a value. While the profile lists no languages, the result is
            // "undefined" whatever language is stored.
            return this.WhenAnyValue(x => x.CurrentUserSettings)
                .WhereNotNull()
                .Select(x => x.ContentLanguage)
                .CombineLatest(HasContentLanguages(), Tuple.Create)
                .Select(x => x.Item2 ? x.Item1 : "undefined")
                .DistinctUntilChanged();
        }
        
        public IObservable<string> GetLatestIapReceiptData()
        {
            return Observable.Defer(() => Observable.Return(GetUserSettings().LatestIapReceiptData));
        }
        
        /// <summary>
        /// Emits whether the profile lists any content language, skipping null lists.
        /// </summary>
        private IObservable<bool> HasContentLanguages()
        {
            return _appSettingsRepository.WhenAnyValue(x => x.ProfileSettings.ContentLanguages)
                .WhereNotNull()
                .Select(x => x.Any());
        }
        
        public IObservable<Unit> SetMigrationVersion(int version)
        {
            return SetValueDeferred(userSettings => userSettings.MigrationVersion = version);
        }

        /// <summary>
        /// Nothing is written until the returned observable is subscribed. SetValue then runs on
        /// the realm scheduler.
        /// </summary>
        private IObservable<Unit> SetValueDeferred(Action<UserSettings> action)
        {
            return Observable.Defer(() => SetValue(action))
                .SubscribeOn(_realmScheduler);
        }

        /// <summary>
        /// Runs at once on the calling thread, inside a single write transaction. It returns
        /// Observables.Unit only after the commit, and an exception from the action escapes before
        /// Commit.
        /// </summary>
        private IObservable<Unit> SetValue(Action<UserSettings> action)
        {
            var realm = _realmProvider();
            var userSettings = GetUserSettings();

            using (var transaction = realm.BeginWrite())
            {
                action(userSettings);
                transaction.Commit();
                realm.Refresh();

                return Observables.Unit;
            }
        }

        /// <summary>
        /// Deferred, scheduler-bound form of ChangeProperty, following the same pattern as
        /// SetValueDeferred.
        /// </summary>
        private IObservable<int> ChangePropertyDeferred(
            Func<UserSettings, int> propertySelector,
            Func<UserSettings, int> changeFunc,
            Func<int, bool> isAllowed)
        {
            return Observable.Defer(() => ChangeProperty(propertySelector, changeFunc, isAllowed))
                .SubscribeOn(_realmScheduler);
        }
        
        /// <summary>
        /// Tests the current value with isAllowed, applies changeFunc in a transaction only when
        /// allowed, and emits the value as it stands afterwards.
        /// </summary>
        private IObservable<int> ChangeProperty(
            Func<UserSettings, int> propertySelector,
            Func<UserSettings, int> changeFunc,
            Func<int, bool> isAllowed)
        {
            var realm = _realmProvider();
            var userSettings = GetUserSettings();
            
            if (isAllowed(propertySelector(userSettings)))
            {
                using (var transaction = realm.BeginWrite())
                {
                    // The return value of changeFunc is ignored. Only its assignment to the
                    // managed record matters.
                    changeFunc(userSettings);
                    transaction.Commit();
                    realm.Refresh();
                }
            }

            // This read happens after the commit, so it reports the changed value, or the
            // unchanged one when the change was refused.
            return Observable.Return(propertySelector(userSettings));
        }

        /// <summary>
        /// Steps by 10 while the value is below 250. From 240 it goes to 250, and from 250 it emits
        /// 250 unchanged.
        /// </summary>
        public IObservable<int> IncreaseWebTextZoom()
        {
            return ChangePropertyDeferred(
                x => x.WebTextZoom,
                x => x.WebTextZoom = x.WebTextZoom + 10,
                x => x < 250);
        }

        /// <summary>
        /// Steps by 10 while the value is above 50. From 60 it goes to 50, and from 50 it stays at
        /// 50.
        /// </summary>
        public IObservable<int> DecreaseWebTextZoom()
        {
            return ChangePropertyDeferred(
                x => x.WebTextZoom,
                x => x.WebTextZoom = x.WebTextZoom - 10,
                x => x > 50);
        }

        /// <summary>
        /// The value is in milliseconds, as GetAppUsageTime reads it. The usage-time pipeline keeps
        /// its own running total seeded at construction, so its next persist writes that total over
        /// this value.
        /// </summary>
        public IObservable<Unit> SetAppUsageTime(int time)
        {
            return SetValueDeferred(userSettings => userSettings.AppUsageTime = time);
        }

        public IObservable<Unit> SetIsAnalyticsEnabled(bool isEnabled)
        {
            return SetValueDeferred(userSettings => userSettings.IsAnalyticsEnabled = isEnabled);
        }

        public IObservable<Unit> SetShouldShowAnalyticsOptInDialog(bool shouldShow)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldShowAnalyticsOptInDialog = shouldShow);
        }

        public IObservable<Unit> SetShouldDownloadOnlyViaWifi(bool shouldDownloadOnlyViaWifi)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldDownloadOnlyViaWifi = shouldDownloadOnlyViaWifi);
        }

        public IObservable<Unit> SetShouldShowHotzones(bool shouldShowHotzones)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldShowHotzones = shouldShowHotzones);
        }

        public IObservable<Unit> SetIsReaderBackgroundWhite(bool isWhite)
        {
            return SetValueDeferred(userSettings => userSettings.IsReaderBackgroundWhite = isWhite);
        }

        public IObservable<Unit> SetIsDarkModeEnabled(bool isEnabled)
        {
            return SetValueDeferred(userSettings => userSettings.IsDarkModeEnabled = isEnabled);
        }

        public IObservable<Unit> SetStorageLimit(int limit)
        {
            return SetValueDeferred(userSettings => userSettings.StorageLimit = limit);
        }

        public IObservable<Unit> SetShouldAskForStorageLimitVerification(bool shouldAsk)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldAskForStorageLimitVerification = shouldAsk);
        }

        public IObservable<Unit> SetShouldAskForStoreReview(bool shouldAsk)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldAskForStoreReview = shouldAsk);
        }

        public IObservable<Unit> SetShouldShowHelpForReaderNavigation(bool shouldShow)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldShowHelpForReaderNavigation = shouldShow);
        }

        public IObservable<Unit> SetShouldShowHelpForReaderTapImage(bool shouldShow)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldShowHelpForReaderTapImage = shouldShow);
        }

        public IObservable<Unit> SetShouldShowHelpForReaderPageJumpUndo(bool shouldShow)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldShowHelpForReaderPageJumpUndo = shouldShow);
        }

        public IObservable<Unit> SetShouldShowHelpForRemoveEdition(bool shouldShow)
        {
            return SetValueDeferred(userSettings => userSettings.ShouldShowHelpForRemoveEdition = shouldShow);
        }

        public IObservable<Unit> SetAppStoreUrl(string storeUrl)
        {
            return SetValueDeferred(userSettings => userSettings.AppStoreUrl = storeUrl);
        }

        /// <summary>
        /// Unlike the increase and decrease methods, this stores any value without a range check.
        /// </summary>
        public IObservable<Unit> SetWebTextZoom(int textZoom) 
        {
            return SetValueDeferred(userSettings => userSettings.WebTextZoom = textZoom);
        }

        /// <summary>
        /// GetContentLanguage still reports "undefined" for this value while the profile lists no
        /// content languages.
        /// </summary>
        public IObservable<Unit> SetContentLanguage(string languageCode)
        {
            return SetValueDeferred(userSettings => userSettings.ContentLanguage = languageCode);
        }

        public IObservable<Unit> SetLatestIapReceiptData(string receiptData)
        {
            return SetValueDeferred(userSettings => userSettings.LatestIapReceiptData = receiptData);
        }

        /// <summary>
        /// Releases the live query behind CurrentUserSettings, after which the WhenAnyValue-based
        /// getters stop receiving updates.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}

/*
 * Keeps one Realm-stored UserSettings record and exposes its fields as observables and setters.
 * The constructor loads or creates that record, then mirrors Realm changes into the
 * CurrentUserSettings property on the realm scheduler. The reactive getters read that mirrored
 * value, while the deferred getters re-read the record from Realm when subscribed. Setters run on
 * the realm scheduler inside a write transaction and refresh the realm, so the mirror picks up the
 * change. Foreground usage time is added up from lifecycle events and written back when the app
 * goes to background or when usage time is requested.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Services.Lifecycle;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Shared.Repositories;

public sealed class UserSettingsRepository : ReactiveObject, IUserSettingsRepository
{
    /// <summary>
    /// Holds the CurrentUserSettings subscription, which Dispose releases.
    /// </summary>
    private readonly CompositeDisposable _disposables;
    
    private readonly RealmProvider _realmProvider;
    private readonly ILifecycleService _lifecycleService;
    private readonly IAppSettingsRepository _appSettingsRepository;
    /// <summary>
    /// Serves both as the thread for Realm work through SubscribeOn and as the clock for usage-time
    /// sums.
    /// </summary>
    private readonly IScheduler _realmScheduler;
    /// <summary>
    /// Each signal feeds a true into the usage-time scan, as a background event would, so the time
    /// gathered so far is written without the app leaving the foreground.
    /// </summary>
    private readonly ISubject<Unit> _persistAppUsageTimeSignals;
    
    /// <summary>
    /// Holds the result of CreateCopy on the stored record, refreshed on every change to the Realm
    /// collection, and null when the collection is empty.
    /// </summary>
    [ObservableAsProperty]
    private UserSettings CurrentUserSettings { get; }

    public UserSettingsRepository(
        RealmProvider realmProvider,
        ILifecycleService lifecycleService,
        IAppSettingsRepository appSettingsRepository,
        IScheduler realmScheduler)
    {
        _disposables = new CompositeDisposable();
        _realmProvider = realmProvider;
        _lifecycleService = lifecycleService;
        _appSettingsRepository = appSettingsRepository;
        _realmScheduler = realmScheduler;
        _persistAppUsageTimeSignals = new Subject<Unit>();

        // This call must come first because it creates the record on first run, and the three
        // steps below all work on the object it returns.
        UserSettings initialUserSettings = GetUserSettings();
        
        // Seeding with the initial record gives the property a value before the Realm observable
        // emits for the first time.
        InitCurrentUserSettingsProperty(initialUserSettings);
        PersistRandomStringIfNeeded(initialUserSettings);
        HandleAutomaticAppUsageTimePersistence(initialUserSettings);
    }

    /// <summary>
    /// Defer obtains the realm only at subscription, which happens on _realmScheduler, so the query
    /// and its notifications stay on that thread.
    /// </summary>
    private void InitCurrentUserSettingsProperty(UserSettings initial) =>
        Observable
            .Defer(() =>
                _realmProvider
                    .Invoke()
                    .All<UserSettings>()
                    .AsObservable()
                    .Select(x => x.FirstOrDefault()?.CreateCopy()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.CurrentUserSettings, initial.CreateCopy())
            .DisposeWith(_disposables);

    /// <summary>
    /// Returns the first stored record, or creates and commits a default one when none exists.
    /// Getters and setters call this on every use, so each call reads from the realm of the current
    /// thread.
    /// </summary>
    private UserSettings GetUserSettings()
    {
        Realm realm = _realmProvider.Invoke();
        var userSettingsQuery = realm.All<UserSettings>();
        if (userSettingsQuery.Any())
        {
            var userSettings = userSettingsQuery.First();
            return userSettings;
        }

        // The transaction is disposed when the method returns, after the commit below.
        using var realmTransaction = realm.BeginWrite();
        var initialSettings = new UserSettings
        {
            StorageLimit = int.MaxValue,
            ShouldAskForStorageLimitVerification = true,
            ShouldAskForStoreReview = true,
            ShouldShowAnalyticsOptInDialog = _appSettingsRepository.BuildSettings.IsAnalyticsEnabled,
            ShouldShowHelpForReaderNavigation = true,
            ShouldShowHelpForReaderTapImage = true,
            ShouldShowHelpForReaderPageJumpUndo = true,
            ShouldShowHelpForRemoveEdition = true
        };
        // Adds the record as a new object rather than updating an existing one.
        realm.Add(initialSettings, false);
        realmTransaction.Commit();
        // This runs only on the first-run path and only after the commit. The subscription may
        // call SetValue at once, and SetValue calls GetUserSettings, which must then find the
        // record instead of creating another.
        InitInitialReaderHotzoneHighlightingEnabledSetting();
        return initialSettings;
    }

    private void InitInitialReaderHotzoneHighlightingEnabledSetting() =>
        _appSettingsRepository
            .WhenAnyValue(x => x.BrandingSettings.IsReaderHotzoneHighlightingEnabled)
            .SubscribeSafe(x =>
            {
                // The write runs as soon as SetValue is called, so the returned observable is not
                // needed.
                SetValue(s => s.ShouldShowHotzones = x);
            });

    /// <summary>
    /// Creates the identifier once and keeps it in the record. The "n" format gives 32 hex digits
    /// without hyphens.
    /// </summary>
    private void PersistRandomStringIfNeeded(UserSettings userSettings)
    {
        if (string.IsNullOrEmpty(userSettings.RandomString))
        {
            _realmProvider.Invoke().Write(() => userSettings.RandomString = Guid.NewGuid().ToString("n"));
        }

        // Reads from the record, so the value stays the same across launches.
        RandomString = userSettings.RandomString;
    }

    private void HandleAutomaticAppUsageTimePersistence(UserSettings userSettings)
    {
        // Starting state: in the foreground, the clock at the current scheduler time, and the
        // usage total loaded from the record.
        var initial = (IsInBackground: false, PreviousUnixEpochTime: _realmScheduler.Now.ToUnixTimeMilliseconds(), UsageTime: userSettings.AppUsageTime);
        // Scan folds each lifecycle change or persist signal into a running total. Only true
        // states pass the filter, and each one writes the total to the record.
        _lifecycleService
            .IsInBackground
            .Merge(_persistAppUsageTimeSignals.ToTrue())
            .Scan(
                initial,
                ReduceToAppUsageTime)
            .Where(x => x.IsInBackground)
            .SelectMany(x => SetValue(y => y.AppUsageTime = x.UsageTime))
            .Subscribe();
    }

    /// <summary>
    /// On a true event the time since the previous event is added to the total. For example,
    /// previous time 1000 and total 5000, then true at 4000, gives 8000 with previous time 4000. A
    /// false event at 9000 keeps 8000 and only moves the previous time to 9000.
    /// </summary>
    private (bool IsInBackground, long PreviousUnixEpochTime, long UsageTime) ReduceToAppUsageTime(
        (bool IsInBackground, long PreviousUnixEpochTime, long UsageTime) previous,
        bool isInBackground)
    {
        long currentUnixEpochTime = _realmScheduler.Now.ToUnixTimeMilliseconds();
        long usageTime = isInBackground
            ? previous.UsageTime + currentUnixEpochTime - previous.PreviousUnixEpochTime
            : previous.UsageTime;

        return (isInBackground, currentUnixEpochTime, usageTime);
    }

    public string RandomString { get; private set; }

    #region Getter Methods
    
    /// <summary>
    /// Reads the value once at subscription, on the subscribing thread, and then completes.
    /// </summary>
    public IObservable<int> GetMigrationVersion() =>
        Observable.Defer(() => Observable.Return(GetUserSettings().MigrationVersion));

    /// <summary>
    /// In these getters WhereNotNull skips the null emitted when no record exists, and
    /// DistinctUntilChanged drops repeats caused by changes to other fields.
    /// </summary>
    public IObservable<int> GetWebTextZoom() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.WebTextZoom)
            .DistinctUntilChanged();

    /// <summary>
    /// The signal is sent when the method is called, not at subscription. It runs the scan and
    /// SetValue synchronously, so the current total is stored before the deferred read takes place.
    /// </summary>
    public IObservable<TimeSpan> GetAppUsageTime()
    {
        _persistAppUsageTimeSignals.OnNext(Unit.Default);
        return Observable.Defer(() => Observable.Return(TimeSpan.FromMilliseconds(GetUserSettings().AppUsageTime)));
    }

    public IObservable<bool> IsAnalyticsEnabled() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.IsAnalyticsEnabled)
            .DistinctUntilChanged();

    public IObservable<bool> ShouldShowAnalyticsOptInDialog() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.ShouldShowAnalyticsOptInDialog)
            .DistinctUntilChanged();

    public IObservable<bool> ShouldDownloadOnlyViaWifi() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.ShouldDownloadOnlyViaWifi)
            .DistinctUntilChanged();

    /// <summary>
    /// Like the other deferred getters, this emits the stored value once and does not follow later
    /// changes.
    /// </summary>
    public IObservable<bool> ShouldShowHotzones() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().ShouldShowHotzones));

    public IObservable<bool> IsReaderBackgroundWhite() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().IsReaderBackgroundWhite));

    public IObservable<bool> IsDarkModeEnabled() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.IsDarkModeEnabled)
            .DistinctUntilChanged();

    public IObservable<int> GetStorageLimit() =>
        this.WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.StorageLimit)
            .DistinctUntilChanged();

    public IObservable<bool> ShouldAskForStorageLimitVerification() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.ShouldAskForStorageLimitVerification)
            .DistinctUntilChanged();

    public IObservable<bool> ShouldAskForStoreReview() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().ShouldAskForStoreReview));

    public IObservable<bool> ShouldShowHelpForReaderNavigation() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForReaderNavigation));

    public IObservable<bool> ShouldShowHelpForReaderTapImage() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForReaderTapImage));

    public IObservable<bool> ShouldShowHelpForReaderPageJumpUndo() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForReaderPageJumpUndo));

    public IObservable<bool> ShouldShowHelpForRemoveEdition() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().ShouldShowHelpForRemoveEdition));

    public IObservable<string> GetAppStoreUrl() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().AppStoreUrl));

    /// <summary>
    /// Emits only after both sources have produced a value. When the profile's content-language
    /// list is empty, the result is "undefined" instead of the stored code.
    /// </summary>
    public IObservable<string> GetContentLanguage() =>
        this
            .WhenAnyValue(x => x.CurrentUserSettings)
            .WhereNotNull()
            .Select(x => x.ContentLanguage)
            .CombineLatest(HasContentLanguages(), Tuple.Create)
            .Select(x => x.Item2
                ? x.Item1
                : "undefined")
            .DistinctUntilChanged();

    public IObservable<string> GetLatestIapReceiptData() =>
        Observable
            .Defer(() => Observable.Return(GetUserSettings().LatestIapReceiptData));

    /// <summary>
    /// A null language list emits nothing, so GetContentLanguage waits until the list is set.
    /// </summary>
    private IObservable<bool> HasContentLanguages() =>
        _appSettingsRepository
            .WhenAnyValue(x => x.ProfileSettings.ContentLanguages)
            .WhereNotNull()
            .Select(x => x.Any());

    #endregion

    #region Setter Methods

    public IObservable<Unit> SetMigrationVersion(int version) =>
        SetValueDeferred(userSettings => userSettings.MigrationVersion = version);

    /// <summary>
    /// SubscribeOn moves the deferred write onto the realm scheduler, and nothing is written until
    /// the returned observable is subscribed.
    /// </summary>
    private IObservable<Unit> SetValueDeferred(Action<UserSettings> action) =>
        Observable
            .Defer(() => SetValue(action))
            .SubscribeOn(_realmScheduler);

    /// <summary>
    /// Writes synchronously when called. Refresh moves this realm to the newly committed version so
    /// the change can be seen and notified at once.
    /// </summary>
    private IObservable<Unit> SetValue(Action<UserSettings> action)
    {
        Realm realm = _realmProvider.Invoke();
        UserSettings userSettings = GetUserSettings();
        using var realmTransaction = realm.BeginWrite();
        action(userSettings);
        realmTransaction.Commit();
        realm.Refresh();
        return Observables.Unit;
    }

    #endregion

    #region Setter Methods

    /// <summary>
    /// Nothing runs until subscription, and then it runs on the realm scheduler, as in
    /// SetValueDeferred.
    /// </summary>
    private IObservable<int> ChangePropertyDeferred(
        Func<UserSettings, int> propertySelector,
        Func<UserSettings, int> changeFunc,
        Func<int, bool> isAllowed) =>
        Observable
            .Defer(() => ChangeProperty(propertySelector, changeFunc, isAllowed))
            .SubscribeOn(_realmScheduler);

    /// <summary>
    /// Reads the current value, applies the change only if isAllowed accepts that value, and emits
    /// the value that results.
    /// </summary>
    private IObservable<int> ChangeProperty(
        Func<UserSettings, int> propertySelector,
        Func<UserSettings, int> changeFunc,
        Func<int, bool> isAllowed)
    {
        Realm realm = _realmProvider.Invoke();
        UserSettings userSettings = GetUserSettings();
        if (isAllowed(propertySelector(userSettings)))
        {
            using var realmTransaction = realm.BeginWrite();
            changeFunc(userSettings);
            realmTransaction.Commit();
            realm.Refresh();
        }

        // Emits the new value, or the unchanged one when the change was refused.
        return Observable.Return(propertySelector(userSettings));
    }

    /// <summary>
    /// Steps by 10 while the current value is below 250. For example, 240 becomes 250, and a
    /// further call leaves 250. A value of 245 still passes the check and becomes 255.
    /// </summary>
    public IObservable<int> IncreaseWebTextZoom() =>
        ChangePropertyDeferred(x => x.WebTextZoom, x => x.WebTextZoom += 10, x => x < 250);

    /// <summary>
    /// Steps down by 10 while the current value is above 50. For example, 60 becomes 50, and a
    /// further call leaves 50.
    /// </summary>
    public IObservable<int> DecreaseWebTextZoom() =>
        ChangePropertyDeferred(x => x.WebTextZoom, x => x.WebTextZoom -= 10, x => x > 50);

    /// <summary>
    /// GetAppUsageTime reads this value as milliseconds.
    /// </summary>
    public IObservable<Unit> SetAppUsageTime(int time) =>
        SetValueDeferred(userSettings => userSettings.AppUsageTime = time);

    public IObservable<Unit> SetIsAnalyticsEnabled(bool isEnabled) =>
        SetValueDeferred(userSettings => userSettings.IsAnalyticsEnabled = isEnabled);

    public IObservable<Unit> SetShouldShowAnalyticsOptInDialog(bool shouldShow) =>
        SetValueDeferred(userSettings => userSettings.ShouldShowAnalyticsOptInDialog = shouldShow);

    public IObservable<Unit> SetShouldDownloadOnlyViaWifi(bool shouldDownloadOnlyViaWifi) =>
        SetValueDeferred(userSettings => userSettings.ShouldDownloadOnlyViaWifi = shouldDownloadOnlyViaWifi);

    public IObservable<Unit> SetShouldShowHotzones(bool shouldShowHotzones) =>
        SetValueDeferred(userSettings => userSettings.ShouldShowHotzones = shouldShowHotzones);

    public IObservable<Unit> SetIsReaderBackgroundWhite(bool isWhite) =>
        SetValueDeferred(userSettings => userSettings.IsReaderBackgroundWhite = isWhite);

    public IObservable<Unit> SetIsDarkModeEnabled(bool isEnabled) =>
        SetValueDeferred(userSettings => userSettings.IsDarkModeEnabled = isEnabled);

    public IObservable<Unit> SetStorageLimit(int limit) =>
        SetValueDeferred(userSettings => userSettings.StorageLimit = limit);

    public IObservable<Unit> SetShouldAskForStorageLimitVerification(bool shouldAsk) =>
        SetValueDeferred(userSettings => userSettings.ShouldAskForStorageLimitVerification = shouldAsk);

    public IObservable<Unit> SetShouldAskForStoreReview(bool shouldAsk) =>
        SetValueDeferred(userSettings => userSettings.ShouldAskForStoreReview = shouldAsk);

    public IObservable<Unit> SetShouldShowHelpForReaderNavigation(bool shouldShow) =>
        SetValueDeferred(userSettings => userSettings.ShouldShowHelpForReaderNavigation = shouldShow);

    public IObservable<Unit> SetShouldShowHelpForReaderTapImage(bool shouldShow) =>
        SetValueDeferred(userSettings => userSettings.ShouldShowHelpForReaderTapImage = shouldShow);

    public IObservable<Unit> SetShouldShowHelpForReaderPageJumpUndo(bool shouldShow) =>
        SetValueDeferred(userSettings => userSettings.ShouldShowHelpForReaderPageJumpUndo = shouldShow);

    public IObservable<Unit> SetShouldShowHelpForRemoveEdition(bool shouldShow) =>
        SetValueDeferred(userSettings => userSettings.ShouldShowHelpForRemoveEdition = shouldShow);

    public IObservable<Unit> SetAppStoreUrl(string storeUrl) =>
        SetValueDeferred(userSettings => userSettings.AppStoreUrl = storeUrl);

    /// <summary>
    /// Writes the value directly, without the 50 and 250 checks used by the increase and decrease
    /// methods.
    /// </summary>
    public IObservable<Unit> SetWebTextZoom(int textZoom) =>
        SetValueDeferred(userSettings => userSettings.WebTextZoom = textZoom);

    public IObservable<Unit> SetContentLanguage(string languageCode) =>
        SetValueDeferred(userSettings => userSettings.ContentLanguage = languageCode);

    public IObservable<Unit> SetLatestIapReceiptData(string receiptData) =>
        SetValueDeferred(userSettings => userSettings.LatestIapReceiptData = receiptData);

    #endregion
    
    /// <summary>
    /// After this call CurrentUserSettings stops following Realm changes.
    /// </summary>
    public void Dispose()
    {
        _disposables.Dispose();
    }
}

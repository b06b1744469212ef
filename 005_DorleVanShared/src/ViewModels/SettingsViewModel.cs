/*
 * Exposes app, user and storage settings as read-only reactive properties and passes the user's
 * changes back to repositories and the storage service. Each dependency comes from a constructor
 * argument or, when that is null, from the Splat locator. On activation, each property is bound to
 * a repository, storage or file-service observable, and all subscriptions go into one
 * CompositeDisposable. Storage-limit verification requests from the storage service are answered
 * through a user dialog, and a cancelled dialog raises ResetStorageLimitSignals. Several setter
 * methods log an analytics event before returning the observable of the underlying write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Models.Storage;
using System.Reactive;
using System.Reactive.Concurrency;

namespace DorleVan.Shared.ViewModels
{
    public sealed class SettingsViewModel : ViewModelBase, ISettingsViewModel
    {
        readonly IAnalyticsService _analyticsService;
        readonly IFileService _fileService;
        readonly IStorageService _storageService;
        readonly IUserInteractionService _userInteractionService;
        readonly IAppSettingsRepository _appSettingsRepository;
        readonly IUserSettingsRepository _userSettingsRepository;
        /// <summary>
        /// Schedulers for the disk-space query: the query is subscribed on _ioScheduler and its
        /// results are delivered on _mainScheduler.
        /// </summary>
        readonly IScheduler _mainScheduler;
        readonly IScheduler _ioScheduler;
        /// <summary>
        /// Private source for ResetStorageLimitSignals; values are pushed only when a storage-limit
        /// dialog returns Cancelled.
        /// </summary>
        readonly ISubject<Unit> _resetLimitSignalsSubject;

        /// <summary>
        /// Every dependency is optional; a null argument is replaced by the instance registered in
        /// Splat's Locator, and both schedulers come from the registered ISchedulerService.
        /// bindingScheduler is handed to the base class as given.
        /// </summary>
        public SettingsViewModel(
            IAnalyticsService analyticsService = null,
            IFileService fileService = null,
            IStorageService storageService = null,
            IUserInteractionService userInteractionService = null,
            IAppSettingsRepository appSettingsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IScheduler mainScheduler = null,
            IScheduler ioScheduler = null,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _storageService = storageService ?? Locator.Current.GetService<IStorageService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _ioScheduler = ioScheduler ?? Locator.Current.GetService<ISchedulerService>().IOScheduler;
            // Created in the constructor rather than on activation, so ResetStorageLimitSignals
            // keeps returning the same source across activations.
            _resetLimitSignalsSubject = new Subject<Unit>();

            Initialize();
        }

        /// <summary>
        /// Binds the properties first and then registers the storage-limit handler; both add their
        /// subscriptions to disposables, so disposing it drops every binding and the handler
        /// together.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitProperties(disposables);
            InitStorageLimitInteraction(disposables);
        }

        /// <summary>
        /// IsStorageLimitEnabled and ShowsSectionGeneral are derived from other properties of this
        /// view model rather than from services, and are bound after the properties they read.
        /// </summary>
        void InitProperties(CompositeDisposable disposables)
        {
            InitShowsSectionReaderProperty(disposables);
            InitShowsDarkModeSwitchProperty(disposables);
            InitIsAnalyticsEnabledProperty(disposables);
            InitShouldDownloadOnlyViaWifiProperty(disposables);
            InitShouldShowHotzonesProperty(disposables);
            InitIsReaderBackgroundWhiteProperty(disposables);
            InitIsDarkModeEnabledProperty(disposables);
            InitLanguageCodesProperty(disposables);
            InitSelectedLanguageCodeProperty(disposables);
            InitStorageLimitProperty(disposables);
            InitShouldAskForStorageLimitVerificationProperty(disposables);
            InitOccupiedDiskSpaceProperties(disposables);
            InitIsStorageLimitEnabledProperty(disposables);
            InitShowsSectionGeneralProperty(disposables);
        }

        void InitShowsSectionReaderProperty(CompositeDisposable disposables)
        {
            // The whole path BrandingSettings.IsEditionsEnabled is observed, so the reader section
            // follows whether editions are enabled in the branding settings.
            _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsEditionsEnabled)
                .ToPropertyEx(this, x => x.ShowsSectionReader)
                .DisposeWith(disposables);
        }

        void InitShowsDarkModeSwitchProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsDarkModeSupportEnabled)
                .ToPropertyEx(this, x => x.ShowsDarkModeSwitch)
                .DisposeWith(disposables);
        }

        void InitIsAnalyticsEnabledProperty(CompositeDisposable disposables)
        {
            // The repository result is passed through AsObservable before binding; the other user
            // settings below use the same pattern.
            _userSettingsRepository
                .IsAnalyticsEnabled()
                .AsObservable()
                .ToPropertyEx(this, x => x.IsAnalyticsEnabled)
                .DisposeWith(disposables);
        }

        void InitShouldDownloadOnlyViaWifiProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .ShouldDownloadOnlyViaWifi()
                .AsObservable()
                .ToPropertyEx(this, x => x.ShouldDownloadOnlyViaWifi)
                .DisposeWith(disposables);
        }

        void InitShouldShowHotzonesProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .ShouldShowHotzones()
                .AsObservable()
                .ToPropertyEx(this, x => x.ShouldShowHotzones)
                .DisposeWith(disposables);
        }

        void InitIsReaderBackgroundWhiteProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .IsReaderBackgroundWhite()
                .AsObservable()
                .ToPropertyEx(this, x => x.IsReaderBackgroundWhite)
                .DisposeWith(disposables);
        }

        void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .IsDarkModeEnabled()
                .AsObservable()
                .ToPropertyEx(this, x => x.IsDarkModeEnabled)
                .DisposeWith(disposables);
        }

        void InitLanguageCodesProperty(CompositeDisposable disposables)
        {
            // LanguageCodes may be null or empty; InitShowsSectionGeneralProperty handles both
            // cases.
            _appSettingsRepository.WhenAnyValue(x => x.ProfileSettings.ContentLanguages)
                .ToPropertyEx(this, x => x.LanguageCodes)
                .DisposeWith(disposables);
        }

        void InitSelectedLanguageCodeProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .GetContentLanguage()
                .AsObservable()
                .ToPropertyEx(this, x => x.SelectedLanguageCode)
                .DisposeWith(disposables);
        }

        void InitStorageLimitProperty(CompositeDisposable disposables)
        {
            // StorageLimit mirrors the storage service's Limit; IsStorageLimitEnabled reads
            // int.MaxValue here as no limit.
            _storageService.WhenAnyValue(x => x.Limit)
                .ToPropertyEx(this, x => x.StorageLimit)
                .DisposeWith(disposables);
        }

        void InitShouldAskForStorageLimitVerificationProperty(CompositeDisposable disposables)
        {
            _storageService.WhenAnyValue(x => x.ShouldAskForVerification)
                .ToPropertyEx(this, x => x.ShouldAskForStorageLimitVerification)
                .DisposeWith(disposables);
        }

        void InitOccupiedDiskSpaceProperties(CompositeDisposable disposables)
        {
            // The disk-space query is wrapped in a command so that its running state can be
            // observed; the async call is subscribed on the IO scheduler and results arrive on the
            // main scheduler.
            var loadOccupiedDiskSpaceCommand = ReactiveCommand.CreateFromObservable(
                () => Observable.FromAsync(() => _storageService.GetOccupiedDiskSpace())
                    .SubscribeOn(_ioScheduler),
                outputScheduler: _mainScheduler
            );

            // Divides the raw value twice by 1024 and rounds to two decimals, e.g. 1,572,864
            // becomes 1.5 and 1,000,000 becomes 0.95.
            loadOccupiedDiskSpaceCommand
                .Select(space => (float)Math.Round((space / 1024f) / 1024f, 2))
                .ToPropertyEx(this, x => x.OccupiedDiskSpace)
                .DisposeWith(disposables);

            // IsExecuting is true from the start of each query until it completes, and that state
            // feeds IsLoadingOccupiedDiskSpace.
            loadOccupiedDiskSpaceCommand.IsExecuting
                .ToPropertyEx(this, x => x.IsLoadingOccupiedDiskSpace)
                .DisposeWith(disposables);

            // StartWith triggers one load on activation, and after that every deleted folder
            // reloads the figure. InvokeCommand executes only when the command can execute, so a
            // deletion that arrives while a load is still running does not start a second load.
            _fileService
                .FolderDeleted
                .ToSignal()
                .StartWith(Unit.Default)
                .InvokeCommand(loadOccupiedDiskSpaceCommand)
                .DisposeWith(disposables);
        }

        void InitIsStorageLimitEnabledProperty(CompositeDisposable disposables)
        {
            // Example: SetIsStorageLimitSettingEnabled(false) stores int.MaxValue, so this becomes
            // false; any other limit, such as 10, makes it true.
            this.WhenAnyValue(x => x.StorageLimit)
                .Select(x => x != int.MaxValue)
                .ToPropertyEx(this, x => x.IsStorageLimitEnabled)
                .DisposeWith(disposables);
        }

        void InitShowsSectionGeneralProperty(CompositeDisposable disposables)
        {
            // Emits true once the analytics switch is shown, the dark mode switch is shown, or the
            // language list is non-empty; a null LanguageCodes counts as empty. Combinations where
            // all three are off emit nothing.
            this.WhenAnyValue(
                    x => x.ShowsAnalyticsSwitch,
                    x => x.ShowsDarkModeSwitch,
                    x => x.LanguageCodes)
                .Where(x => x.Item1 || x.Item2 || (x.Item3?.Any() ?? false))
                .ToTrue()
                .ToPropertyEx(this, x => x.ShowsSectionGeneral)
                .DisposeWith(disposables);
        }

        void InitStorageLimitInteraction(CompositeDisposable disposables)
        {
            // Answers each verification request from the storage service: it shows the
            // least-recently-used deletion dialog with the request's input, hands the chosen
            // action back through SetOutput, then decides whether to emit a reset signal.
            _storageService
                .Interaction
                .RegisterHandler(async x =>
                {
                    var result = await _userInteractionService.ShowDeleteLeastRecentlyUsedEditionsDialogAsync(x.Input);
                    x.SetOutput(result);
                    // Runs after SetOutput, so the output is already set when subscribers of
                    // ResetStorageLimitSignals are notified.
                    EmitResetLimitSignalIfNeeded(result);
                })
                .DisposeWith(disposables);
        }

        void EmitResetLimitSignalIfNeeded(LimitVerifyAction action)
        {
            // Only a cancelled dialog signals; any other action leaves the subscribers untouched.
            if (action == LimitVerifyAction.Cancelled)
            {
                _resetLimitSignalsSubject.OnNext(Unit.Default);
            }
        }
        #region SettingsViewModel

        public bool ShowsSectionGeneral { [ObservableAsProperty] get; }

        public bool ShowsSectionReader { [ObservableAsProperty] get; }

        public bool ShowsDarkModeSwitch { [ObservableAsProperty] get; }

        public bool IsAnalyticsEnabled { [ObservableAsProperty] get; }

        public bool ShouldDownloadOnlyViaWifi { [ObservableAsProperty] get; }

        public bool ShouldShowHotzones { [ObservableAsProperty] get; }

        public bool IsReaderBackgroundWhite { [ObservableAsProperty] get; }

        public bool IsDarkModeEnabled { [ObservableAsProperty] get; }

        public bool IsStorageLimitEnabled { [ObservableAsProperty] get; }

        public int StorageLimit { [ObservableAsProperty] get; }

        public bool ShouldAskForStorageLimitVerification { [ObservableAsProperty] get; }

        public float OccupiedDiskSpace { [ObservableAsProperty] get; }

        public bool IsLoadingOccupiedDiskSpace { [ObservableAsProperty] get; }

        public IList<string> LanguageCodes { [ObservableAsProperty] get; }

        public string SelectedLanguageCode { [ObservableAsProperty] get; }

        /// <summary>
        /// Read directly from build settings on each access, not through an observable; true only
        /// when analytics is enabled and its switch is configured to show.
        /// </summary>
        public bool ShowsAnalyticsSwitch
            => _appSettingsRepository.BuildSettings.IsAnalyticsEnabled &&
                _appSettingsRepository.BuildSettings.ShowsAnalyticsSwitch;

        /// <summary>
        /// AsObservable hides the subject, so callers can subscribe but cannot push values.
        /// </summary>
        public IObservable<Unit> ResetStorageLimitSignals => _resetLimitSignalsSubject.AsObservable();

        #endregion

        #region Public Methods

        /// <summary>
        /// Unlike the other switch setters, this one logs no analytics event before writing.
        /// </summary>
        public IObservable<Unit> SetIsAnalyticsEnabled(bool isEnabled)
            => _userSettingsRepository.SetIsAnalyticsEnabled(isEnabled);

        public IObservable<Unit> SetDownloadOnlyViaWifiSetting(bool isEnabled)
        {
            _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.SettingsSwitchDownloadOnlyViaWifi(isEnabled));

            return _userSettingsRepository.SetShouldDownloadOnlyViaWifi(isEnabled);
        }

        public IObservable<Unit> SetShowHotzonesSetting(bool isEnabled)
        {
            _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.SettingsSwitchShowHotzones(isEnabled));

            return _userSettingsRepository.SetShouldShowHotzones(isEnabled);
        }

        public IObservable<Unit> SetIsReaderBackgroundWhiteSetting(bool isWhite)
        {
            _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.SettingsSwitchWhiteReaderBackground(isWhite));

            return _userSettingsRepository.SetIsReaderBackgroundWhite(isWhite);
        }

        public IObservable<Unit> SetIsDarkModeEnabled(bool isEnabled)
        {
            _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.SettingsSwitchDarkMode(isEnabled));

            return _userSettingsRepository.SetIsDarkModeEnabled(isEnabled);
        }

        /// <summary>
        /// Turning the limit on sets a limit of 10; turning it off stores int.MaxValue, which
        /// IsStorageLimitEnabled reads as disabled.
        /// </summary>
        public IObservable<Unit> SetIsStorageLimitSettingEnabled(bool isEnabled)
        {
            _analyticsService.TrackEvent(Models.Analytics.AnalyticsEvents.SettingsSwitchManageMemory(isEnabled));

            if (isEnabled)
            {
                return SetStorageLimit(10);
            }

            return SetStorageLimit(int.MaxValue);
        }

        /// <summary>
        /// SetLimitAsync starts as soon as this method is called, not when the returned observable
        /// is subscribed; the returned observable yields Unit when the task completes.
        /// </summary>
        public IObservable<Unit> SetStorageLimit(int limit)
        {
            return _storageService.SetLimitAsync(limit).ToObservable().ToSignal();
        }

        /// <summary>
        /// Same task-to-signal pattern as SetStorageLimit: the write begins at call time.
        /// </summary>
        public IObservable<Unit> SetShouldAskForStorageLimitVerification(bool shouldAsk)
        {
            return _storageService
                .SetShouldAskForVerificationAsync(shouldAsk)
                .ToObservable()
                .ToSignal();
        }

        public IObservable<Unit> SetContentLanguage(string languageCode)
        {
            return _userSettingsRepository.SetContentLanguage(languageCode);
        }
        #endregion
    }
}

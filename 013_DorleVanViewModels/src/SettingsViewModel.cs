/*
 * Backs a settings screen by mirroring values from app settings, user settings and the storage
 * service into read-only reactive properties, and offering setter methods that return observables
 * which write changes back to those sources. All subscriptions are created on activation and added
 * to the activation's CompositeDisposable, so they end when that collection is disposed. Occupied
 * disk space is measured by a command on the IO scheduler once at activation and again after each
 * folder deletion reported by the file service. A handler on the storage service's interaction
 * shows the dialog for deleting least recently used editions and raises a reset signal when the
 * user dismisses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Genesis.Observables;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Resources;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Analytics;
using DorleVan.Models.Storage;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
	public sealed class SettingsViewModel : ViewModelBase, ISettingsViewModel
	{
		private readonly IAnalyticsService _analyticsService;
		private readonly IFileService _fileService;
		private readonly IStorageService _storageService;
		private readonly IUserInteractionService _userInteractionService;
		private readonly IAppSettingsRepository _appSettingsRepository;
		private readonly IUserSettingsRepository _userSettingsRepository;
		private readonly IScheduler _mainScheduler;
		private readonly IScheduler _ioScheduler;
		/// <summary>
		/// Fires once each time the user dismisses the storage limit dialog; subscribers see it
		/// only through ResetStorageLimitSignals.
		/// </summary>
		private readonly ISubject<Unit> _resetLimitSignalsSubject;

		/// <summary>
		/// Each dependency left null is resolved from the Splat locator, and bindingScheduler goes
		/// to the base class; Initialize runs last so every field is assigned before it does.
		/// </summary>
		public SettingsViewModel(
			IAnalyticsService? analyticsService = null,
			IFileService? fileService = null,
			IStorageService? storageService = null,
			IUserInteractionService? userInteractionService = null,
			IAppSettingsRepository? appSettingsRepository = null,
			IUserSettingsRepository? userSettingsRepository = null,
			IScheduler? mainScheduler = null,
			IScheduler? ioScheduler = null,
			IScheduler? bindingScheduler = null)
			: base(bindingScheduler)
		{
			_analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
			_fileService = fileService ?? Locator.Current.GetService<IFileService>();
			_storageService = storageService ?? Locator.Current.GetService<IStorageService>();
			_userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
			_appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
			_userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
			// The scheduler service is looked up separately for each scheduler, and only when that
			// scheduler was not passed in.
			_mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
			_ioScheduler = ioScheduler ?? Locator.Current.GetService<ISchedulerService>().IOScheduler;
			_resetLimitSignalsSubject = new Subject<Unit>();

			Initialize();
		}

		/// <summary>
		/// Properties are wired before the interaction handler is registered, and both share the
		/// same disposables, so they live and end together.
		/// </summary>
		protected override void OnStartWithActivation(CompositeDisposable disposables)
		{
			InitProperties(disposables);
			InitStorageLimitInteraction(disposables);
		}

		/// <summary>
		/// The last two calls derive values from this view model's own properties, which the
		/// earlier calls populate.
		/// </summary>
		private void InitProperties(CompositeDisposable disposables)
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

		private void InitShowsSectionReaderProperty(CompositeDisposable disposables)
		{
			// The nested path is watched as a whole, so a new BrandingSettings object or a changed
			// flag on it both produce a value.
			_appSettingsRepository
				.WhenAnyValue(x => x.BrandingSettings.IsEditionsEnabled)
				.ToPropertyEx(this, x => x.ShowsSectionReader)
				.DisposeWith(disposables);
		}

		private void InitShowsDarkModeSwitchProperty(CompositeDisposable disposables)
		{
			_appSettingsRepository
				.WhenAnyValue(x => x.BrandingSettings.IsDarkModeSupportEnabled)
				.ToPropertyEx(this, x => x.ShowsDarkModeSwitch)
				.DisposeWith(disposables);
		}

		private void InitIsAnalyticsEnabledProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository
				.IsAnalyticsEnabled()
				.ToPropertyEx(this, x => x.IsAnalyticsEnabled)
				.DisposeWith(disposables);
		}

		private void InitShouldDownloadOnlyViaWifiProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository
				.ShouldDownloadOnlyViaWifi()
				.ToPropertyEx(this, x => x.ShouldDownloadOnlyViaWifi)
				.DisposeWith(disposables);
		}

		private void InitShouldShowHotzonesProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository
				.ShouldShowHotzones()
				.ToPropertyEx(this, x => x.ShouldShowHotzones)
				.DisposeWith(disposables);
		}

		private void InitIsReaderBackgroundWhiteProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository
				.IsReaderBackgroundWhite()
				.ToPropertyEx(this, x => x.IsReaderBackgroundWhite)
				.DisposeWith(disposables);
		}

		private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository
				.IsDarkModeEnabled()
				.ToPropertyEx(this, x => x.IsDarkModeEnabled)
				.DisposeWith(disposables);
		}

		private void InitLanguageCodesProperty(CompositeDisposable disposables)
		{
			_appSettingsRepository
				.WhenAnyValue(x => x.ProfileSettings.ContentLanguages)
				.ToPropertyEx(this, x => x.LanguageCodes)
				.DisposeWith(disposables);
		}

		private void InitSelectedLanguageCodeProperty(CompositeDisposable disposables)
		{
			_userSettingsRepository
				.GetContentLanguage()
				.ToPropertyEx(this, x => x.SelectedLanguageCode)
				.DisposeWith(disposables);
		}

		private void InitStorageLimitProperty(CompositeDisposable disposables)
		{
			_storageService
				.WhenAnyValue(x => x.Limit)
				.ToPropertyEx(this, x => x.StorageLimit)
				.DisposeWith(disposables);
		}

		private void InitShouldAskForStorageLimitVerificationProperty(CompositeDisposable disposables)
		{
			_storageService
				.WhenAnyValue(x => x.ShouldAskForVerification)
				.ToPropertyEx(this, x => x.ShouldAskForStorageLimitVerification)
				.DisposeWith(disposables);
		}

		private void InitOccupiedDiskSpaceProperties(CompositeDisposable disposables)
		{
			// The async query is subscribed on the IO scheduler, while results and IsExecuting
			// changes are delivered on the main scheduler.
			var occupiedDiskSpaceCommand = ReactiveCommand.CreateFromObservable(() =>
				Observable.FromAsync(() => _storageService.GetOccupiedDiskSpace()).SubscribeOn(_ioScheduler),
				outputScheduler: _mainScheduler);

			// The raw value is divided by 1024 twice and rounded to two decimals, e.g. 3,670,016
			// becomes 3.5 and 1,000,000 becomes 0.95.
			occupiedDiskSpaceCommand
				.Select(space => (float)Math.Round(space / 1024f / 1024f, 2))
				.ToPropertyEx(this, x => x.OccupiedDiskSpace)
				.DisposeWith(disposables);

			// True while a measurement is running, so the view can show a loading state.
			occupiedDiskSpaceCommand.IsExecuting
				.ToPropertyEx(this, x => x.IsLoadingOccupiedDiskSpace)
				.DisposeWith(disposables);

			// StartWith triggers the first measurement at activation, and each deletion triggers
			// another; InvokeCommand skips a signal that arrives while the command is still
			// executing, because it cannot execute then.
			_fileService.FolderDeleted
				.ToSignal()
				.StartWith(Unit.Default)
				.InvokeCommand(occupiedDiskSpaceCommand)
				.DisposeWith(disposables);
		}

		private void InitIsStorageLimitEnabledProperty(CompositeDisposable disposables)
		{
			// int.MaxValue is the value used for "no limit", matching what
			// SetIsStorageLimitSettingEnabled writes when disabling.
			this.WhenAnyValue(x => x.StorageLimit)
				.Select(x => x != int.MaxValue)
				.ToPropertyEx(this, x => x.IsStorageLimitEnabled)
				.DisposeWith(disposables);
		}

		private void InitShowsSectionGeneralProperty(CompositeDisposable disposables)
		{
			// Where drops false combinations and ToTrue maps the rest to true, so the section
			// starts hidden, turns visible once any condition holds, and never turns hidden again;
			// a null language list counts as empty.
			this.WhenAnyValue(x => x.ShowsAnalyticsSwitch, x => x.ShowsDarkModeSwitch, x => x.LanguageCodes)
				.Where(x => x.Item1 || x.Item2 || x.Item3?.Any() == true)
				.ToTrue()
				.ToPropertyEx(this, x => x.ShowsSectionGeneral)
				.DisposeWith(disposables);
		}

		private void InitStorageLimitInteraction(CompositeDisposable disposables)
		{
			// The dialog's result is set as the interaction output before the reset signal is
			// raised, so the storage service receives the answer first.
			_storageService
				.Interaction
				.RegisterHandler(async x =>
				{
					var action = await _userInteractionService.ShowDeleteLeastRecentlyUsedEditionsDialogAsync(x.Input);
					x.SetOutput(action);
					EmitResetLimitSignalIfNeeded(action);
				})
				.DisposeWith(disposables);
		}

		/// <summary>
		/// Only Dismiss triggers the reset signal; any other action leaves it silent.
		/// </summary>
		private void EmitResetLimitSignalIfNeeded(LimitVerifyAction action)
		{
			if (action == LimitVerifyAction.Dismiss)
			{
				_resetLimitSignalsSubject.OnNext(Unit.Default);
			}
		}
		
		
		#region Functions and observables
		
		/// <summary>
		/// Unlike the other switch setters, this one tracks no analytics event.
		/// </summary>
		public IObservable<Unit> SetIsAnalyticsEnabled(bool isEnabled)
		{
			return _userSettingsRepository.SetIsAnalyticsEnabled(isEnabled);
		}
		
		public IObservable<Unit> SetDownloadOnlyViaWifiSetting(bool isEnabled)
		{
			// The event is tracked as soon as the method is called, even if the returned
			// observable is never subscribed.
			_analyticsService.TrackEvent(AnalyticsEvents.SettingsSwitchDownloadOnlyViaWifi(isEnabled));
			return _userSettingsRepository.SetShouldDownloadOnlyViaWifi(isEnabled);
		}

		public IObservable<Unit> SetShowHotzonesSetting(bool isEnabled)
		{
			_analyticsService.TrackEvent(AnalyticsEvents.SettingsSwitchShowHotzones(isEnabled));
			return _userSettingsRepository.SetShouldShowHotzones(isEnabled);
		}

		public IObservable<Unit> SetIsReaderBackgroundWhiteSetting(bool isWhite)
		{
			_analyticsService.TrackEvent(AnalyticsEvents.SettingsSwitchWhiteReaderBackground(isWhite));
			return _userSettingsRepository.SetIsReaderBackgroundWhite(isWhite);
		}

		public IObservable<Unit> SetIsDarkModeEnabled(bool isEnabled)
		{
			_analyticsService.TrackEvent(AnalyticsEvents.SettingsSwitchDarkMode(isEnabled));
			return _userSettingsRepository.SetIsDarkModeEnabled(isEnabled);
		}

		/// <summary>
		/// Enabling applies a default limit of 10, and disabling writes int.MaxValue, which
		/// IsStorageLimitEnabled reads as off.
		/// </summary>
		public IObservable<Unit> SetIsStorageLimitSettingEnabled(bool isEnabled)
		{
			_analyticsService.TrackEvent(AnalyticsEvents.SettingsSwitchManageMemory(isEnabled));

			if (isEnabled)
			{
				return SetStorageLimit(10);
			}
			else
			{
				return SetStorageLimit(int.MaxValue);
			}
		}

		/// <summary>
		/// SetLimitAsync runs as soon as this method is called; the returned observable only
		/// reports its completion as a single Unit, or its error.
		/// </summary>
		public IObservable<Unit> SetStorageLimit(int limit)
		{
			return _storageService
				.SetLimitAsync(limit)
				.ToObservable()
				.ToSignal();
		}

		/// <summary>
		/// Like SetStorageLimit, the write starts on call and the observable signals only
		/// completion.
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
		
		#region Properties

		/// <summary>
		/// Fody generates the backing helper, and each property holds its type's default until its
		/// source first emits.
		/// </summary>
		[ObservableAsProperty]
		public bool ShowsSectionGeneral { get; }

		[ObservableAsProperty]
		public bool ShowsSectionReader { get; }

		[ObservableAsProperty]
		public bool ShowsDarkModeSwitch { get; }
		
		[ObservableAsProperty]
		public bool IsAnalyticsEnabled { get; }
		
		[ObservableAsProperty]
		public bool ShouldDownloadOnlyViaWifi { get; }

		[ObservableAsProperty]
		public bool ShouldShowHotzones { get; }

		[ObservableAsProperty]
		public bool IsReaderBackgroundWhite { get; }

		[ObservableAsProperty]
		public bool IsDarkModeEnabled { get; }
		
		[ObservableAsProperty]
		public bool IsStorageLimitEnabled { get; }
		
		[ObservableAsProperty]
		public int StorageLimit { get; }
		
		[ObservableAsProperty]
		public bool ShouldAskForStorageLimitVerification { get; }
		
		[ObservableAsProperty]
		public float OccupiedDiskSpace { get; }

		[ObservableAsProperty]
		public bool IsLoadingOccupiedDiskSpace { get; }

		/// <summary>
		/// Null until app settings supply a language list.
		/// </summary>
		[ObservableAsProperty]
		public IList<string>? LanguageCodes { get; }
		
		[ObservableAsProperty]
		public string? SelectedLanguageCode { get; }

		/// <summary>
		/// Computed on every read from build settings and true only when analytics is enabled and
		/// the switch is allowed.
		/// </summary>
		public bool ShowsAnalyticsSwitch => _appSettingsRepository.BuildSettings.IsAnalyticsEnabled &&
			_appSettingsRepository.BuildSettings.ShowsAnalyticsSwitch;

		/// <summary>
		/// AsObservable hides the subject, so consumers can listen but cannot push values.
		/// </summary>
		public IObservable<Unit> ResetStorageLimitSignals => _resetLimitSignalsSubject.AsObservable();
		
		#endregion
	}
}

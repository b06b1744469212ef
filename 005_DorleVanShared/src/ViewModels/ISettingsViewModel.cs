/*
 * Settings screen contract. Current values are read-only properties, and each change goes through
 * a Set method that returns an IObservable<Unit> the caller subscribes to. The Shows flags decide
 * which sections and switches the view displays. ResetStorageLimitSignals is a separate stream the
 * view listens to for storage limit resets.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface ISettingsViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        IObservable<Unit> SetIsAnalyticsEnabled(bool isEnabled);
        IObservable<Unit> SetDownloadOnlyViaWifiSetting(bool isEnabled);
        IObservable<Unit> SetShowHotzonesSetting(bool isEnabled);
        IObservable<Unit> SetIsReaderBackgroundWhiteSetting(bool isWhite);
        IObservable<Unit> SetIsDarkModeEnabled(bool isEnabled);
        IObservable<Unit> SetIsStorageLimitSettingEnabled(bool isEnabled);
        IObservable<Unit> SetStorageLimit(int limit);
        IObservable<Unit> SetShouldAskForStorageLimitVerification(bool shouldAsk);
        IObservable<Unit> SetContentLanguage(string languageCode);

        bool ShowsSectionGeneral { get; }
        bool ShowsSectionReader { get; }
        bool ShowsAnalyticsSwitch { get; }
        bool ShowsDarkModeSwitch { get; }

        bool IsAnalyticsEnabled { get; }
        bool ShouldDownloadOnlyViaWifi { get; }
        bool ShouldShowHotzones { get; }
        bool IsReaderBackgroundWhite { get; }
        bool IsDarkModeEnabled { get; }
        bool IsStorageLimitEnabled { get; }
        int StorageLimit { get; }
        bool ShouldAskForStorageLimitVerification { get; }
        /// <summary>
        /// This value is paired with IsLoadingOccupiedDiskSpace, so a view can check that flag
        /// before showing the figure.
        /// </summary>
        float OccupiedDiskSpace { get; }
        bool IsLoadingOccupiedDiskSpace { get; }

        string SelectedLanguageCode { get; }
        IList<string> LanguageCodes { get; }

        IObservable<Unit> ResetStorageLimitSignals { get; }
    }
}

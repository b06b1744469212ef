/*
 * Contract for the settings screen: read-only flags and values describe the current settings, and
 * each is changed through a Set method that returns a Unit stream instead of a property setter.
 * The storage limit has three parts, namely an enabled flag, an integer limit and whether to ask
 * for verification, and ResetStorageLimitSignals is a separate stream tied to that group. Disk
 * usage is exposed as a float with its own loading flag.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ISettingsViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        bool ShowsAnalyticsSwitch { get; }
        bool IsAnalyticsEnabled { get; }
        bool ShouldDownloadOnlyViaWifi { get; }
        bool ShouldShowHotzones { get; }
        bool IsReaderBackgroundWhite { get; }
        bool IsStorageLimitEnabled { get; }
        int StorageLimit { get; }
        bool ShouldAskForStorageLimitVerification { get; }
        float OccupiedDiskSpace { get; }
        bool IsLoadingOccupiedDiskSpace { get; }
        string SelectedLanguageCode { get; }
        IList<string> LanguageCodes { get; }

        IObservable<Unit> SetIsAnalyticsEnabled(bool isEnabled);
        IObservable<Unit> SetDownloadOnlyViaWifiSetting(bool isEnabled);
        IObservable<Unit> SetShowHotzonesSetting(bool isEnabled);
        IObservable<Unit> SetIsReaderBackgroundWhiteSetting(bool isWhite);

        IObservable<Unit> SetIsStorageLimitSettingEnabled(bool isEnabled);
        IObservable<Unit> SetStorageLimit(int limit);
        IObservable<Unit> SetShouldAskForStorageLimitVerification(bool shouldAsk);

        /// <summary>
        /// Takes a language code string of the kind listed in LanguageCodes.
        /// </summary>
        IObservable<Unit> SetContentLanguage(string languageCode);

        IObservable<Unit> ResetStorageLimitSignals { get; }
    }
}

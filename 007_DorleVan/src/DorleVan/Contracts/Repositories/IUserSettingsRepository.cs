/*
 * Declares the contract for user preferences, where each value is read through an IObservable
 * getter and written through a matching Set method returning a Unit observable, plus zoom steps
 * and a plain RandomString property.
 */
using System;
using System.Reactive;

namespace DorleVan.Contracts.Repositories
{
    public interface IUserSettingsRepository
    {
        IObservable<int> GetMigrationVersion();

        IObservable<int> GetStorageLimit();

        IObservable<int> GetWebTextZoom();

        IObservable<bool> IsAnalyticsEnabled();

        IObservable<bool> ShouldShowAnalyticsOptInDialog();

        IObservable<bool> ShouldDownloadOnlyViaWifi();

        /// <returns>Returns true if should show hotzones, false otherwise</returns>
        IObservable<bool> ShouldShowHotzones();

        IObservable<bool> IsReaderBackgroundWhite();

        IObservable<bool> ShouldAskForStorageLimitVerification();

        IObservable<bool> ShouldShowHelpForReaderNavigation();

        IObservable<bool> ShouldShowHelpForReaderTapImage();

        IObservable<bool> ShouldShowHelpForReaderPageJumpUndo();

        IObservable<bool> ShouldShowHelpForRemoveEdition();

        IObservable<string> GetAppStoreUrl();

        IObservable<string> GetContentLanguage();

        IObservable<string> GetLatestIapReceiptData();

        /// <summary>
        /// Writes return IObservable&lt;Unit&gt;, so a caller learns only that the value was stored
        /// or that storing failed, never the value itself.
        /// </summary>
        IObservable<Unit> SetMigrationVersion(int version);

        /// <summary>
        /// Unlike SetWebTextZoom, which emits Unit, the two zoom steps emit an int, so each step
        /// hands a value back to the caller.
        /// </summary>
        IObservable<int> IncreaseWebTextZoom();

        IObservable<int> DecreaseWebTextZoom();

        IObservable<Unit> SetIsAnalyticsEnabled(bool isAnalyticsEnabled);

        IObservable<Unit> SetShouldShowAnalyticsOptInDialog(bool shouldShow);

        IObservable<Unit> SetShouldDownloadOnlyViaWifi(bool shouldDownloadOnlyViaWifi);

        IObservable<Unit> SetShouldShowHotzones(bool shouldShowHotzones);

        IObservable<Unit> SetIsReaderBackgroundWhite(bool isWhite);

        IObservable<Unit> SetStorageLimit(int limit);

        IObservable<Unit> SetShouldAskForStorageLimitVerification(bool shouldAsk);

        IObservable<Unit> SetShouldShowHelpForReaderNavigation(bool shouldShow);

        IObservable<Unit> SetShouldShowHelpForReaderTapImage(bool shouldShow);

        IObservable<Unit> SetShouldShowHelpForReaderPageJumpUndo(bool shouldShow);

        IObservable<Unit> SetShouldShowHelpForRemoveEdition(bool shouldShow);

        IObservable<Unit> SetAppStoreUrl(string storeUrl);

        IObservable<Unit> SetWebTextZoom(int textZoom);

        IObservable<Unit> SetContentLanguage(string languageCode);

        IObservable<Unit> SetLatestIapReceiptData(string receiptData);

        /// <summary>
        /// The only synchronous property; every other member is reached through an observable.
        /// </summary>
        string RandomString { get; }
    }
}

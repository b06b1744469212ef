/*
 * Stores the app's per-user preferences as one Realm object: storage limit and text zoom, usage
 * time, analytics consent, reader display options, and flags for one-time help screens and
 * prompts. CreateCopy turns it into a new instance that holds the same values but is not attached
 * to any realm.
 */
using Realms;

namespace DorleVan.Models.Settings
{
    public class UserSettings : RealmObject, ICanBeCopied<UserSettings>
    {
        public const string Undefined = "undefined";

        /// <summary>
        /// Every property carries DoNotNotify, so the PropertyChanged weaver adds no change
        /// notifications to any of them.
        /// </summary>
        [PropertyChanged.DoNotNotify]
        public int MigrationVersion { get; set; }

        [PropertyChanged.DoNotNotify]
        public int StorageLimit { get; set; }

        /// <summary>
        /// Persisted in the realm under the name ArticleTextZoom, while the code uses WebTextZoom.
        /// Renaming the mapped name changes which stored value is read.
        /// </summary>
        [MapTo("ArticleTextZoom")]
        [PropertyChanged.DoNotNotify]
        public int WebTextZoom { get; set; }

        [PropertyChanged.DoNotNotify]
        public long AppUsageTime { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool IsAnalyticsEnabled { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldShowAnalyticsOptInDialog { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldDownloadOnlyViaWifi { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldShowHotzones { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool IsReaderBackgroundWhite { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool IsDarkModeEnabled { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldAskForStorageLimitVerification { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldAskForStoreReview { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldShowHelpForReaderNavigation { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldShowHelpForReaderTapImage { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldShowHelpForReaderPageJumpUndo { get; set; }

        [PropertyChanged.DoNotNotify]
        public bool ShouldShowHelpForRemoveEdition { get; set; }

        [PropertyChanged.DoNotNotify]
        public string RandomString { get; set; }

        [PropertyChanged.DoNotNotify]
        public string AppStoreUrl { get; set; }

        [PropertyChanged.DoNotNotify]
        public string ContentLanguage { get; set; }

        [PropertyChanged.DoNotNotify]
        public string LatestIapReceiptData { get; set; }

		/// <summary>
		/// Copies each of the 20 persisted properties by hand into a fresh object that is created
		/// with new and not added to any realm. A property added to the class stays at its default
		/// in copies until it is also listed here.
		/// </summary>
		public UserSettings CreateCopy()
		{
			return new UserSettings
			{
				MigrationVersion = MigrationVersion,
				StorageLimit = StorageLimit,
				WebTextZoom = WebTextZoom,
				AppUsageTime = AppUsageTime,
				IsAnalyticsEnabled = IsAnalyticsEnabled,
				ShouldShowAnalyticsOptInDialog = ShouldShowAnalyticsOptInDialog,
				ShouldDownloadOnlyViaWifi = ShouldDownloadOnlyViaWifi,
				ShouldShowHotzones = ShouldShowHotzones,
				IsReaderBackgroundWhite = IsReaderBackgroundWhite,
				IsDarkModeEnabled = IsDarkModeEnabled,
				ShouldAskForStorageLimitVerification = ShouldAskForStorageLimitVerification,
				ShouldAskForStoreReview = ShouldAskForStoreReview,
				ShouldShowHelpForReaderNavigation = ShouldShowHelpForReaderNavigation,
				ShouldShowHelpForReaderTapImage = ShouldShowHelpForReaderTapImage,
				ShouldShowHelpForReaderPageJumpUndo = ShouldShowHelpForReaderPageJumpUndo,
				ShouldShowHelpForRemoveEdition = ShouldShowHelpForRemoveEdition,
				RandomString = RandomString,
				AppStoreUrl = AppStoreUrl,
				ContentLanguage = ContentLanguage,
				LatestIapReceiptData = LatestIapReceiptData
			};
		}
	}
}

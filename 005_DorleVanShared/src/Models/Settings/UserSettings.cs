/*
 * Stores settings flags, counters and strings as one persisted Realm object, with every value
 * starting at zero, false or null. Each property is marked DoNotNotify, which leaves it out of
 * PropertyChanged's change-notification weaving. Each is also marked Preserve, which keeps linker
 * trimming from removing it. CreateCopy produces a detached instance carrying every stored value.
 */
using System.Diagnostics.CodeAnalysis;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Settings
{
	[Preserve(AllMembers = true)]
	public class UserSettings : RealmObject, ICanBeCopied<UserSettings>
	{
		public const string Undefined = "undefined";

		[DoNotNotify]
		[Preserve]
		public int MigrationVersion { get; set; } = 0;

		[SuppressMessage("ReSharper", "StringLiteralTypo")]
		[DoNotNotify]
		[Preserve]
		public int StorageLimit { get; set; } = 0;

		/// <summary>
		/// MapTo stores this property in the Realm schema under the name ArticleTextZoom. Renaming
		/// the C# property leaves the stored column unchanged, while changing the MapTo name
		/// changes it.
		/// </summary>
		[DoNotNotify]
		[Preserve]
		[MapTo("ArticleTextZoom")]
		public int WebTextZoom { get; set; } = 0;

		[DoNotNotify]
		[Preserve]
		public long AppUsageTime { get; set; } = 0;

		[DoNotNotify]
		[Preserve]
		public bool IsAnalyticsEnabled { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool ShouldShowAnalyticsOptInDialog { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool ShouldDownloadOnlyViaWifi { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool ShouldShowHotzones { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool IsReaderBackgroundWhite { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool IsDarkModeEnabled { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool ShouldAskForStorageLimitVerification { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public bool ShouldAskForStoreReview { get; set; } = false;

		[DoNotNotify, Preserve] public bool ShouldShowHelpForReaderNavigation { get; set; } = false;

		[DoNotNotify, Preserve] public bool ShouldShowHelpForReaderTapImage { get; set; } = false;

		[DoNotNotify, Preserve] public bool ShouldShowHelpForReaderPageJumpUndo { get; set; } = false;

		[DoNotNotify, Preserve] public bool ShouldShowHelpForRemoveEdition { get; set; } = false;

		[DoNotNotify]
		[Preserve]
		public string RandomString { get; set; } = null;

		[DoNotNotify]
		[Preserve]
		public string AppStoreUrl { get; set; } = null;

		[DoNotNotify]
		[Preserve]
		public string ContentLanguage { get; set; } = null;

		/// <summary>
		/// Has no explicit initializer, but as a string it still starts as null, like the other
		/// strings.
		/// </summary>
		[DoNotNotify]
		[Preserve]
		public string LatestIapReceiptData { get; set; }

		/// <summary>
		/// Copies all 20 stored properties into a new instance that is not added to any Realm. The
		/// copy can be read and changed without a write transaction. A property added to the class
		/// must also be copied here, or copies will lose its value.
		/// </summary>
		public UserSettings CreateCopy()
		{
			var result = new UserSettings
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
				LatestIapReceiptData = LatestIapReceiptData,
			};

			return result;
		}

		/// <summary>
		/// Parameterless constructor for Realm, which needs one to create instances when it reads
		/// stored objects.
		/// </summary>
		[Preserve]
		public UserSettings() { }
	}
}

/*
 * An immutable snapshot of which drawer entries are turned on. It takes most flags from a
 * BrandingSettings instance and the rest, plus the sign-in title, from separate arguments. No
 * property can change after construction, so a new instance must be built when branding changes.
 */
namespace DorleVan.Shared.Models.Settings
{
    public sealed class DrawerSettings
    {
        /// <summary>
        /// brandingSettings is read for nine of the flags and must not be null. The other three
        /// flags and the title are stored exactly as passed.
        /// </summary>
        public DrawerSettings(BrandingSettings brandingSettings, bool isMultiKioskEnabled, bool isImprintEnabled, bool isGeneralLinksEnabled, string signInTitle)
        {
            IsMultiKioskEnabled = isMultiKioskEnabled;
            IsSignInEnabled = brandingSettings.IsSignInEnabled;
            // The purchase overview shows when either subscription feature is on. For example,
            // purchase off and active-subscription view on gives true, and only both off gives
            // false.
            IsPurchaseOverviewEnabled = brandingSettings.IsIapSubscriptionPurchaseEnabled || brandingSettings.IsActiveSubscriptionViewEnabled;
            IsVoucherEnabled = brandingSettings.IsVoucherEnabled;
            IsSharingEnabled = brandingSettings.IsSharingEnabled;
            IsIapRestoreEnabled = brandingSettings.IsIapRestoreEnabled;
            IsStaticHtmlEnabled = brandingSettings.IsStaticHtmlEnabled;
            IsStaticHtml2Enabled = brandingSettings.IsStaticHtml2Enabled;
            IsStaticHtml3Enabled = brandingSettings.IsStaticHtml3Enabled;
            IsStaticHtml4Enabled = brandingSettings.IsStaticHtml4Enabled;
            IsImprintEnabled = isImprintEnabled;
            IsGeneralLinksEnabled = isGeneralLinksEnabled;
            SignInTitle = signInTitle;
        }

        public bool IsMultiKioskEnabled { get; }

        public bool IsSignInEnabled { get; }

        public bool IsPurchaseOverviewEnabled { get; }

        public bool IsVoucherEnabled { get; }

        public bool IsSharingEnabled { get; }

        public bool IsIapRestoreEnabled { get; }

        public bool IsStaticHtmlEnabled { get; }

        public bool IsStaticHtml2Enabled { get; }

        public bool IsStaticHtml3Enabled { get; }

        public bool IsStaticHtml4Enabled { get; }

        public bool IsImprintEnabled { get; }

        public bool IsGeneralLinksEnabled { get; }

        public string SignInTitle { get; }
    }
}

/*
 * Builds the device and app description for Android. It reads the package name and version, build
 * manufacturer and release, default locale language, the secure-settings Android ID and the app
 * name resource. The orientation is reported from the Configuration object captured in the
 * constructor.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Provider;
using Java.Util;
using _Microsoft.Android.Resource.Designer;
using Orientation = Android.Content.Res.Orientation;

namespace DorleVan.Shared.Models.Device
{
    public sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly Configuration _configuration;

        public AndroidDeviceInfo(Context context)
        {
            var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            _configuration = context.Resources.Configuration;
            _appIdentifier = context.PackageName;
            _appVersion = packageInfo.VersionName;
            _deviceLocale = Locale.Default.Language;
            _deviceManufacturer = Build.Manufacturer;
            _osVersion = Build.VERSION.Release;
            _platform = "android";
            // Uses the ANDROID_ID value from the secure settings as the device identifier.
            _uuid = global::Android.Provider.Settings.Secure.GetString(context.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
            // LongVersionCode exists from API 28 (P) on. Older systems use the int VersionCode.
            _versionCode = OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.P)
                ? packageInfo.LongVersionCode.ToString()
                : packageInfo.VersionCode.ToString();
            _appName = context.GetString(Resource.String.app_name);
            DorleVanVersion = _appVersion;
        }

        /// <summary>
        /// Any orientation other than Portrait, including undefined, is reported as "landscape".
        /// </summary>
        public override string Orientation => _configuration.Orientation != global::Android.Content.Res.Orientation.Portrait ? "landscape" : "portrait";
        public override string DorleVanVersion { get; }
    }
}

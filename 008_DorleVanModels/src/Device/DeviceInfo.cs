/*
 * Abstract description of the running app and device, which subclasses fill in through protected
 * fields. Fields marked JsonProperty are serialized by Newtonsoft.Json under snake_case keys even
 * though they are not public. The version code and app name are kept out of the JSON. Read-only
 * properties expose the fields, and UserAgent and Environment derive strings from them. Subclasses
 * supply the orientation, the status bar height and the serialized version string.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Device
{
    public abstract class DeviceInfo
    {
        public const string EnvironmentAndroid = "Android";
        public const string EnvironmentiOS = "iOS";
        public const string EnvironmentUnknown = "Unknown";

        public const string PlatformAndroid = "android";
        public const string PlatformiOS = "ios";

        protected const string OrientationPortrait = "portrait";
        protected const string OrientationLandscape = "landscape";

        [JsonProperty ("app_identifier")]
        protected string _appIdentifier;
        [JsonProperty ("app_version")]
        protected string _appVersion;
        [JsonProperty ("device_locale")]
        protected string _deviceLocale;
        [JsonProperty ("device_manufacturer")]
        protected string _deviceManufacturer;
        [JsonProperty ("os_version")]
        protected string _osVersion;
        [JsonProperty ("platform")]
        protected string _platform;
        [JsonProperty ("uuid")]
        protected string _uuid;

        [JsonIgnore]
        protected string _versionCode;
        [JsonIgnore]
        protected string _appName;

        /// <summary>
        /// Joins fields into one string: identifier A, version V, code C, maker M, platform ios, OS
        /// O and locale L give "A V-C (M, iOS O, L)". Null fields become empty text in the
        /// concatenation.
        /// </summary>
        public string UserAgent =>
            _appIdentifier + " " + _appVersion + "-" + _versionCode + " (" + _deviceManufacturer + ", " + Environment + " " + _osVersion + ", " + _deviceLocale + ")";
        public string AppIdentifier => _appIdentifier;
        public string VersionCode => _versionCode;
        public string AppVersion => _appVersion;
        public string AppName => _appName;
        public string DeviceManufacturer => _deviceManufacturer;
        /// <summary>
        /// Read from Xamarin.Essentials on each access instead of from a stored field.
        /// </summary>
        public string DeviceModel => Xamarin.Essentials.DeviceInfo.Model;
        public string DeviceLocale => _deviceLocale;
        public string Platform => _platform;
        public string OsVersion => _osVersion;
        public string UUID => _uuid;

        /// <summary>
        /// This returns iOS when _platform is ios, otherwise Android.
        /// </summary>
        public string Environment => string.Equals (_platform, PlatformiOS, System.StringComparison.OrdinalIgnoreCase) ? EnvironmentiOS : EnvironmentAndroid;

        [JsonIgnore]
        public abstract string Orientation { get; }
        [JsonIgnore]
        public abstract int StatusBarHeight { get; }
        [JsonProperty ("dorlevan_version")]
        public abstract string DorleVanVersion { get; }
    }
}

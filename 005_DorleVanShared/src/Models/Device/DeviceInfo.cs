/*
 * Abstract description of the running app and device, written to JSON by Newtonsoft through the
 * snake_case JsonProperty attributes on its protected fields. Nothing here assigns those fields,
 * so a derived class or deserialization must fill them before the getters return anything but
 * null. Subclasses also supply the orientation and the "dorlevan_version" value.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Device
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

        /// <summary>
        /// Newtonsoft reads and writes these non-public fields because of JsonProperty; the null!
        /// initializers only silence nullable warnings.
        /// </summary>
        [JsonProperty("app_identifier")] protected string _appIdentifier = null!;
        [JsonProperty("app_version")] protected string _appVersion = null!;
        [JsonProperty("device_locale")] protected string _deviceLocale = null!;
        [JsonProperty("device_manufacturer")] protected string _deviceManufacturer = null!;
        [JsonProperty("os_version")] protected string _osVersion = null!;
        [JsonProperty("platform")] protected string _platform = null!;
        [JsonProperty("uuid")] protected string _uuid = null!;
      
        
        
        /// <summary>
        /// Kept out of JSON, yet UserAgent embeds it after the app version.
        /// </summary>
        [JsonIgnore]
        protected string _versionCode = null!;
        
        [JsonIgnore]
        protected string _appName = null!;
        
        [JsonIgnore]
        public abstract string Orientation { get; }
        
        [JsonProperty("dorlevan_version")]
        public abstract string DorleVanVersion { get; }

        /// <summary>
        /// Example: identifier "app", version "1.2", code "34", manufacturer "Maker", OS "13",
        /// locale "en" give "app 1.2-34 (Maker, Android 13, en)", with Environment in the slot
        /// before the OS version.
        /// </summary>
        public string UserAgent => $"{_appIdentifier} {_appVersion}-{_versionCode} ({_deviceManufacturer}, {Environment} {_osVersion}, {_deviceLocale})";
        public string AppIdentifier => _appIdentifier;
        public string VersionCode => _versionCode;
        public string AppVersion => _appVersion;
        public string AppName => _appName;
        public string DeviceManufacturer => _deviceManufacturer;
        public string DeviceModel => Microsoft.Maui.Devices.DeviceInfo.Model;
        public string DeviceLocale => _deviceLocale;
        public string Platform => _platform;
        public string OsVersion => _osVersion;
        public string UUID => _uuid;
        public string Environment => EnvironmentAndroid;
    }
}

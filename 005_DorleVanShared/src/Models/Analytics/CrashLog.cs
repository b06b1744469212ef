using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Device;

namespace DorleVan.Shared.Models.Analytics
{
    /// <summary>
    /// Represents a log of an app crash, including details about the device 
    /// environment.
    /// </summary>
    public sealed class CrashLog
    {
        /// <summary>
        /// Parameterless constructor so Newtonsoft.Json can build an instance in FromJson;
        /// properties have private setters, which the JsonProperty attributes let the serializer
        /// fill.
        /// </summary>
        public CrashLog() { }

        /// <summary>
        /// Creates a new instance with information about the device environment.
        /// </summary>
        public CrashLog(
            string message,
            string stackTrace,
            DeviceInfo deviceInfo,
            string lastEvents,
            bool isPreviewBuild)
        {
            // Device details are copied once here, so later changes to the DeviceInfo object do
            // not alter this log. A null deviceInfo throws NullReferenceException.
            Message = message;
            StackTrace = stackTrace;
            AppIdentifier = deviceInfo.AppIdentifier;
            AppName = deviceInfo.AppName;
            AppVersion = deviceInfo.AppVersion;
            VersionCode = deviceInfo.VersionCode;
            Platform = deviceInfo.Platform;
            OsVersion = deviceInfo.OsVersion;
            UUID = deviceInfo.UUID;
            DeviceLocale = deviceInfo.DeviceLocale;
            DeviceModel = deviceInfo.DeviceModel;
            DeviceManufacturer = deviceInfo.DeviceManufacturer;
            DorleVanVersion = deviceInfo.DorleVanVersion;
            LastEvents = lastEvents;
            IsPreviewBuild = isPreviewBuild;
        }

        /// <summary>
        /// Output keys are the snake_case names from the JsonProperty attributes, not the C#
        /// property names.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Returns null for the JSON literal "null"; malformed input throws a JsonException from
        /// Newtonsoft.Json.
        /// </summary>
        public static CrashLog FromJson(string json) =>
            JsonConvert.DeserializeObject<CrashLog>(json);

        /// <summary>
        /// An optional custom message to attach.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; private set; }

        /// <summary>
        /// App's stack trace that is normally printed in the logs when a
        /// crash happens.
        /// </summary>
        [JsonProperty("stack_trace")]
        public string StackTrace { get; private set; }

        /// <summary>
        /// Bundle identifier of the app.
        /// </summary>
        [JsonProperty("app_identifier")]
        public string AppIdentifier { get; private set; }

        /// <summary>
        /// Name of the app.
        /// </summary>
        [JsonProperty("app_name")]
        public string AppName { get; private set; }

        /// <summary>
        /// Version of the app.
        /// </summary>
        [JsonProperty("app_version")]
        public string AppVersion { get; private set; }

        /// <summary>
        /// Build/Version code of the app.
        /// </summary>
        [JsonProperty("version_code")]
        public string VersionCode { get; private set; }

        /// <summary>
        /// Device's platform the app is running on.
        /// </summary>
        [JsonProperty("platform")]
        public string Platform { get; private set; }

        /// <summary>
        /// Version of the device's OS.
        /// </summary>
        [JsonProperty("os_version")]
        public string OsVersion { get; private set; }

        /// <summary>
        /// Install UUID of the app (cleared together with app data).
        /// </summary>
        [JsonProperty("uuid")]
        public string UUID { get; private set; }

        /// <summary>
        /// Current locale of the device.
        /// </summary>
        [JsonProperty("device_locale")]
        public string DeviceLocale { get; private set; }

        /// <summary>
        /// Model of the device.
        /// </summary>
        [JsonProperty("device_model")]
        public string DeviceModel { get; private set; }

        /// <summary>
        /// Manufacturer of the device's hardware.
        /// </summary>
        [JsonProperty("device_manufacturer")]
        public string DeviceManufacturer { get; private set; }

        /// <summary>
        /// DorleVan version of the user.
        /// </summary>
        [JsonProperty("dorlevan_version")]
        public string DorleVanVersion { get; private set; }

        /// <summary>
        /// Last events before the crash happened.
        /// </summary>
        [JsonProperty("last_events")]
        public string LastEvents { get; private set; }

        /// <summary>
        /// Whether the app is a preview build or not.
        /// </summary>
        [JsonProperty("is_preview_build")]
        public bool IsPreviewBuild { get; private set; }
    }
}

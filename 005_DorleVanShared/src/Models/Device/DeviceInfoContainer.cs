/*
 * Wraps a DeviceInfo so that Newtonsoft serializes it nested under a "device" key, reaching the
 * private field through its JsonProperty.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Device
{
    public class DeviceInfoContainer
    {
        [JsonProperty("device")]
        private readonly DeviceInfo _deviceInfo;

        public DeviceInfoContainer(DeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }
    }
}

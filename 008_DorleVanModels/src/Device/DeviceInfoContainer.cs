/*
 * Wraps a DeviceInfo so that it serializes nested under a "device" key.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Device
{
    public class DeviceInfoContainer
    {
        [JsonProperty ("device")]
        private readonly DeviceInfo _deviceInfo;

        public DeviceInfoContainer (DeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }
    }
}

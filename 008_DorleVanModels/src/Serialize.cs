/*
 * Turns an ApiError into JSON text using the shared Converter.Settings.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models
{
    public static class Serialize
    {
        public static string ToJson(this ApiError self) =>
            JsonConvert.SerializeObject(self, Converter.Settings);
    }
}

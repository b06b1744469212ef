/*
 * Reads an error body that holds an "errors" string array and joins its messages for display.
 */
using System.Linq;
using Newtonsoft.Json;

namespace DorleVan.Models
{
    public partial class ApiError
    {
        [JsonProperty("errors")]
        public string[] Errors { get; set; }

        /// <summary>
        /// A newline goes before each message, so ["a","b"] gives "\na\nb"; an empty array gives ""
        /// and a missing array gives null.
        /// </summary>
        public string ErrorMessage =>
            Errors?.Aggregate(string.Empty, (current, next) => current + "\n" + next);
    }

    public partial class ApiError
    {
        public static ApiError FromJson(string json) =>
            JsonConvert.DeserializeObject<ApiError>(json, Converter.Settings);
    }

    public class Converter
    {
        public static readonly JsonSerializerSettings Settings =
            new JsonSerializerSettings
            {
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
            };
    }
}

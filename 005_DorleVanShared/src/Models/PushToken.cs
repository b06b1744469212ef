/*
 * Wraps the three constructor arguments in one nested object, which Newtonsoft.Json writes under
 * the outer key; neither class has setters, so the values stay as first built.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models
{
    /// <summary>
    /// Serializes as {"fcm_token": {"token", "platform", "firebase"}}. The JsonProperty attribute
    /// makes the internal Token property part of the output.
    /// </summary>
    public sealed class PushToken
    {
        /// <summary>
        /// Being internal, code outside the assembly can set these values only through the
        /// PushToken constructor.
        /// </summary>
        internal sealed class InternalToken
        {
            public InternalToken(string token, string platform, string firebaseProjectId)
            {
                Token = token;
                Platform = platform;
                FirebaseProjectId = firebaseProjectId;
            }
            [JsonProperty("token")]
            public string Token { get; }

            [JsonProperty("platform")]
            public string Platform { get; }

            [JsonProperty("firebase")]
            public string FirebaseProjectId { get; }
        }

        public PushToken(string token, string platform, string firebaseProjectId)
        {
            // The three strings are passed through unchanged, with no checks for null or empty
            // values.
            Token = new InternalToken(token, platform, firebaseProjectId);
        }

        [JsonProperty("fcm_token")]
        internal InternalToken Token { get; }
    }
}

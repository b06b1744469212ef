/*
 * Builds an account update request for either an email change or a password change, each confirmed
 * with the current password. It serializes as {"account": {...}}, and only the fields set by the
 * chosen factory appear.
 */
using Newtonsoft.Json;

namespace DorleVan.Models.Users
{
    public sealed record AccountChange
    {
        private readonly Properties _properties;

        public static AccountChange ForEmail(string email, string password)
        {
            return new AccountChange(new Properties(Email: email, CurrentPassword: password));
        }

        public static AccountChange ForPassword(string newPassword, string confirmedPassword, string currentPassword)
        {
            return new AccountChange(new Properties(Password: newPassword, ConfirmedPassword: confirmedPassword, CurrentPassword: currentPassword));
        }

        private AccountChange(Properties properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// The private field is not serialized; this attributed private property puts the
        /// properties under the "account" key.
        /// </summary>
        [JsonProperty("account")]
        private Properties Wrapper => _properties;

  
        /// <summary>
        /// The explicit properties replace the positional ones so they can carry JSON names. Null
        /// values are left out, so ForEmail sends just email and current_password.
        /// </summary>
        private sealed record Properties(string Email = null, string Password = null, string ConfirmedPassword = null, string CurrentPassword = null)
        {
            [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
            public string Email { get; init; } = Email;
            [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
            public string Password { get; init; } = Password;
            [JsonProperty("password_confirmation", NullValueHandling = NullValueHandling.Ignore)]
            public string ConfirmedPassword { get; init; } = ConfirmedPassword;
            [JsonProperty("current_password", NullValueHandling = NullValueHandling.Ignore)]
            public string CurrentPassword { get; init; } = CurrentPassword;
        }
    }
}

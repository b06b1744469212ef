/*
 * Builds the Newtonsoft.Json body for an account update: each factory fills one Properties record
 * and nests it under an "account" key, and null fields are left out of the output.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Users;

public sealed record AccountChange
{
    private AccountChange(AccountChange.Properties properties)
    {
        Wrapper = properties;
    }

    [JsonProperty("account")] AccountChange.Properties Wrapper { get; }

    /// <summary>
    /// The password argument fills CurrentPassword, so it is sent as current_password while the
    /// password key is omitted.
    /// </summary>
    public static AccountChange ForEmail(string email, string password) => new(new AccountChange.Properties(email, null, null, password));

    public static AccountChange ForPassword(string newPassword, string confirmedPassword,
        string currentPassword) => new(new AccountChange.Properties(null, newPassword, confirmedPassword, currentPassword));

    private sealed record Properties(
        string Email = null,
        string Password = null,
        string ConfirmedPassword = null,
        string CurrentPassword = null)
    {
        /// <summary>
        /// Each positional parameter is re-declared as a property so it can carry its own JSON name
        /// and skip-null rule.
        /// </summary>
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)] public string Email { get; init; } = Email;

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; init; } = Password;

        [JsonProperty("password_confirmation", NullValueHandling = NullValueHandling.Ignore)]
        public string ConfirmedPassword { get; init; } = ConfirmedPassword;

        [JsonProperty("current_password", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentPassword { get; init; } = CurrentPassword;
    }
}

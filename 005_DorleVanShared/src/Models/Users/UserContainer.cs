/*
 * Wraps a User so it serializes nested under a "user" key.
 */
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.Users;

public sealed class UserContainer
{
    public UserContainer(User user)
    {
        User = user;
    }

    [JsonProperty("user")] public User User { get; }
}

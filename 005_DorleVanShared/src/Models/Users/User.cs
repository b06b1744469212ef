using System;
using Newtonsoft.Json;
using Realms;
using PropertyChanged;

namespace DorleVan.Shared.Models.Users;

/// <summary>
/// Class represents the user model on client side.
/// </summary>
public sealed class User : RealmObject, ICanBeCopied<User>
{
    /// <summary>
    /// Default constructor for the User class.
    /// </summary>
    public User()
    {
    }

    /// <summary>
    /// Constructor for the User class with parameters.
    /// </summary>
    public User(string? email = null, string? password = null, string? publicId = null, string? authToken = null,
        bool isAnonymous = false, long profileId = 0)
    {
        Email = email;
        Password = password;
        PublicId = publicId;
        AuthToken = authToken;
        IsAnonymous = isAnonymous;
        ProfileId = profileId;
    }

    /// <summary>
    /// Unique identifier for User class.
    /// </summary>
    public override int GetHashCode() =>
        (ProfileId, PublicId, Email, AuthToken, IsAnonymous, Embedded).GetHashCode();

    /// <summary>
    /// Compares the current User object with another object for equality.
    /// </summary>
    /// <param name="obj">Provides information for object.</param>
    public override bool Equals(object? obj)
    {
        if (obj is not User other)
        {
            return false;
        }

        return (ProfileId, PublicId, Email, AuthToken, IsAnonymous, Embedded)
            .Equals((other.ProfileId, other.PublicId, other.Email, other.AuthToken, other.IsAnonymous, other.Embedded));
    }

    public User CreateCopy()
    {
        // The copy omits Embedded, so it compares unequal to a source that has embedded data.
        return new User(Email, Password, PublicId, AuthToken, IsAnonymous, ProfileId);
    }

    /// <summary>
    /// Primary key: users with the same ProfileId map to one stored record.
    /// </summary>
    [JsonProperty("profile_id")]
    [PrimaryKey]
    [DoNotNotify]
    public long ProfileId { get; private set; }

    [JsonProperty("public_id")]
    [DoNotNotify]
    public string? PublicId { get; private set; }

    [JsonProperty("email")]
    [DoNotNotify]
    public string? Email { get; private set; }

    /// <summary>
    /// Kept out of Realm storage but still read and written as JSON, so the password is never
    /// persisted locally.
    /// </summary>
    [Ignored]
    [JsonProperty("password")]
    public string? Password { get; private set; }

    [JsonProperty("auth_token")]
    [DoNotNotify]
    public string? AuthToken { get; private set; }

    [JsonProperty("anonymous")]
    [DoNotNotify]
    public bool IsAnonymous { get; private set; }

    /// <summary>
    /// Realm stores only Embedded_; this unmapped wrapper lets JSON fill the embedded data and
    /// stamps it with this user's ProfileId as its key.
    /// </summary>
    [JsonProperty("_embedded")]
    private UserEmbedded? Embedded
    {
        get => Embedded_;
        set
        {
            // A missing or null "_embedded" keeps the stored value instead of clearing it.
            if (value is null) { return; }

            Embedded_ = value;
            // Relies on ProfileId being set before "_embedded" is read; otherwise the embedded
            // record gets a key of 0.
            Embedded_.Id = ProfileId;
        }
    }

    [DoNotNotify]
    private UserEmbedded? Embedded_ { get; set; }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Subscriptions;
using Realms;
using PropertyChanged;

namespace DorleVan.Shared.Models.Users;

/// <summary>
/// Class represents the user embedded model on client side.
/// </summary>
public sealed class UserEmbedded : RealmObject
{
    /// <summary>
    /// Default constructor for the UserEmbedded class.
    /// </summary>
    public UserEmbedded()
    {
    }

    /// <summary>
    /// Unique identifier for UserEmbedded class.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = 17;

        // A null list leaves the hash unchanged, so a null list and an absent list hash alike.
        hash = IapPurchasedSubscriptions is null ? hash : (hash * 23) + IapPurchasedSubscriptions.GetHashCode();

        hash = OtherPurchasedSubscriptions is null ? hash : (hash * 23) + OtherPurchasedSubscriptions.GetHashCode();
        
        return hash;
    }

    /// <summary>
    /// Compares the current UserEmbedded object with another object for equality.
    /// </summary>
    /// <param name="obj">Provides information for object.</param>
    public override bool Equals(object? obj)
    {
        // Lists are compared with object.Equals, which treats two separate lists with the same
        // items as equal only if their list type compares by content.
        return (obj is UserEmbedded other) &&
               object.Equals(IapPurchasedSubscriptions, other.IapPurchasedSubscriptions) &&
               object.Equals(OtherPurchasedSubscriptions, other.OtherPurchasedSubscriptions);
    }

    /// <summary>
    /// Set from the owning user's ProfileId, linking the two records one to one.
    /// </summary>
    [PrimaryKey]
    [DoNotNotify]
    public long Id { get; internal set; }

    /// <summary>
    /// Read-only with no setter; Newtonsoft.Json fills it by adding items to the existing list.
    /// </summary>
    [JsonProperty("google_subscriptions")]
    private IList<PurchasedSubscription> IapPurchasedSubscriptions { get; } = null!;

    [JsonProperty("other_subscriptions")]
    private IList<PurchasedSubscription> OtherPurchasedSubscriptions { get; } = null!;
}

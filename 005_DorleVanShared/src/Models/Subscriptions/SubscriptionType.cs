/*
 * Describes a subscription plan that is stored in Realm and read from JSON by snake_case keys.
 * Deserialization or the full constructor fills the plan, and the private setters keep it
 * read-only after that. CreateCopy builds a separate copy that has its own category list. Equality
 * compares the nine scalar fields and then the category ids in order, while the hash uses the
 * scalars only.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DynamicData;
using Genesis.Logging;
using Newtonsoft.Json;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models;
using DorleVan.Shared.Services;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Subscriptions;

[Preserve(AllMembers = true)]
public class SubscriptionType : RealmObject, ICanBeCopied<SubscriptionType>
{
    /// <summary>
    /// DoNotNotify stops PropertyChanged weaving from raising change events for these scalar
    /// properties.
    /// </summary>
    [PrimaryKey]
    [JsonProperty("id")]
    [DoNotNotify]
    public long Id { get; private set; }
    
    [JsonProperty("profile_id")]
    [DoNotNotify]
    public long ProfileId { get; private set; }
    
    [JsonProperty("position")]
    [DoNotNotify]
    public int Position { get; private set; }
    
    [JsonProperty("title")]
    [DoNotNotify]
    public string? Title { get; private set; }
    
    [JsonProperty("duration_unit")]
    [DoNotNotify]
    public string? DurationUnit { get; private set; }
    
    [JsonProperty("duration_amount")]
    [DoNotNotify]
    public int DurationAmount { get; private set; }
    
    [JsonProperty("price")]
    [DoNotNotify]
    public string? Price { get; private set; }
    
    [JsonProperty("currency")]
    [DoNotNotify]
    public string? Currency { get; private set; }
    
    /// <summary>
    /// The JSON key google_product_id feeds IapProductId, so the C# name and the wire name differ.
    /// </summary>
    [JsonProperty("google_product_id")]
    [DoNotNotify]
    public string? IapProductId { get; private set; }
    
    /// <summary>
    /// This property is get-only, so only the constructor assigns it, and it has no DoNotNotify
    /// attribute.
    /// </summary>
    [JsonProperty("category_ids")]
    public IList<long>? CategoryIds { get; }

    /// <summary>
    /// Realm needs a parameterless constructor, and Preserve keeps the linker from trimming it.
    /// </summary>
    [Preserve]
    public SubscriptionType()
    {
    }
    
    /// <summary>
    /// Every parameter has a default, so new(id: 5) leaves the rest zero or null; categoryIds is
    /// stored as the same instance passed in.
    /// </summary>
    public SubscriptionType(
        long id = 0, 
        long profileId = 0, 
        int position = 0, 
        string? title = null, 
        string? iapProductId = null, 
        string? durationUnit = null,
        int durationAmount = 0,
        string? price = null,
        string? currency = null, 
        IList<long>? categoryIds = null)
    {
        Id = id;
        ProfileId = profileId;
        Position = position;
        Title = title;
        IapProductId = iapProductId;
        DurationUnit = durationUnit;
        DurationAmount = durationAmount;
        Price = price;
        Currency = currency;
        CategoryIds = categoryIds;
    }

    /// <summary>
    /// Arguments follow the constructor's order (title, iapProductId, durationUnit), not the order
    /// the properties are declared in; the category list is copied into a new List so the copy
    /// shares no list, and a null CategoryIds makes that List constructor throw
    /// ArgumentNullException.
    /// </summary>
    public SubscriptionType CreateCopy() => new(
        Id, 
        ProfileId, 
        Position,
        Title, 
        IapProductId, 
        DurationUnit,
        DurationAmount,
        Price,
        Currency,
        new List<long>(CategoryIds!));

    /// <summary>
    /// Only Id, Title and IapProductId appear, so plans that differ only in price print the same.
    /// </summary>
    public override string ToString() => $"[{nameof(SubscriptionType)}: " +
                                         $"{nameof(Id)}={Id}, " +
                                         $"{nameof(Title)}={Title}, " +
                                         $"{nameof(IapProductId)}={IapProductId}";
    
    /// <summary>
    /// The category list is left out of the hash, so two equal plans with different list instances
    /// hash the same.
    /// </summary>
    public override int GetHashCode() => (Id, ProfileId, Position, Title, Price, DurationUnit, DurationAmount, Currency, IapProductId).GetHashCode();
    
    /// <summary>
    /// Tuple equality checks the scalars first, then SequenceEqualSafe compares the lists in order;
    /// lists [1,2] and [2,1] make plans unequal even though their hashes match.
    /// </summary>
    public override bool Equals(object? obj) => obj is SubscriptionType other &&
                                                (Id, ProfileId, Position, Title, Price, DurationUnit, DurationAmount, Currency, IapProductId) == (other.Id, other.ProfileId, other.Position, other.Title, other.Price, other.DurationUnit, other.DurationAmount, other.Currency, other.IapProductId) &&
                                                CategoryIds!.SequenceEqualSafe(other.CategoryIds!);
}

/*
 * Stores where a shared widget points, as edition id, page id and page number, persisted by Realm
 * and mapped from snake-case JSON keys. Values are set through the constructor or CreateCopy
 * because the setters are private. Equality and hashing both compare all three fields, so equal
 * objects hash alike.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Editions.Widgets;

[Preserve(AllMembers = true)]
public sealed class SharedWidgetData : RealmObject, ICanBeCopied<SharedWidgetData>
{
    [Preserve]
    public SharedWidgetData() { }

    /// <summary>
    /// With the default zeros the instance reports no data.
    /// </summary>
    public SharedWidgetData(long editionId = 0, long pageId = 0, int pageNumber = 0)
    {
        EditionId = editionId;
        PageId = pageId;
        PageNumber = pageNumber;
    }

    [JsonProperty("edition_id")]
    [DoNotNotify]
    public long EditionId { get; private set; }

    [JsonProperty("page_id")]
    [DoNotNotify]
    public long PageId { get; private set; }

    [JsonProperty("page_number")]
    [DoNotNotify]
    public int PageNumber { get; private set; }

    /// <summary>
    /// Ignored keeps this computed flag out of the Realm schema; it is false only when all three
    /// values are zero.
    /// </summary>
    [Ignored]
    public bool HasData => EditionId != 0 || PageId != 0 || PageNumber != 0;

    public SharedWidgetData CreateCopy()
        => new()
        {
            EditionId = EditionId,
            PageId = PageId,
            PageNumber = PageNumber
        };

    public override int GetHashCode()
    {
        // The running value starts at 17, becomes 17*23 + hash(EditionId) = 391 + hash(EditionId),
        // and is multiplied by 23 before each later field, so field order changes the result;
        // overflow wraps in the default unchecked context.
        var hash = 17;
        hash = hash * 23 + EditionId.GetHashCode();
        hash = hash * 23 + PageId.GetHashCode();
        hash = hash * 23 + PageNumber.GetHashCode();
        return hash;
    }

    public override bool Equals(object obj)
    {
        return obj is SharedWidgetData other
            && EditionId == other.EditionId
            && PageId == other.PageId
            && PageNumber == other.PageNumber;
    }
}

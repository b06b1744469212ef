/*
 * WidgetControl is a Realm-stored, JSON-mapped control with a position, size and icon, while
 * EditionId and WidgetId are not read from JSON and tie it to its owner. Equals, GetHashCode and
 * CreateCopy all cover the same eight fields, so a copy compares equal to its source.
 */
using Realms;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;
using PropertyChanged;

namespace DorleVan.Shared.Models.Editions.Widgets
{
  [Preserve(AllMembers = true)]
  public class WidgetControl : RealmObject, IRepositoryItem<long>, ICanBeCopied<WidgetControl>
  {
    [JsonProperty("id")]
    [PrimaryKey]
    [DoNotNotify]
    public long Id { get; set; }

    [JsonProperty("x")]
    [DoNotNotify]
    public int X { get; set; }

    [JsonProperty("y")]
    [DoNotNotify]
    public int Y { get; set; }

    [JsonProperty("width")]
    [DoNotNotify]
    public int Width { get; set; }

    [JsonProperty("height")]
    [DoNotNotify]
    public int Height { get; set; }

    [JsonProperty("icon")]
    [DoNotNotify]
    public string Icon { get; set; }

    [DoNotNotify]
    public long EditionId { get; set; }

    [DoNotNotify]
    public long WidgetId { get; set; } 

    [Preserve]

    public WidgetControl()
    {
    }

    public override string ToString()
    {
      return $"[WidgetControl: Id={Id}, EditionId={EditionId}, WidgetId={WidgetId}]";
    }

    public override int GetHashCode()
    {
      // The multiplications can overflow and wrap, and only 17 * 23 is marked unchecked. A null
      // Icon is hashed as zero.
      return (((((((unchecked(17 * 23) + Id.GetHashCode()) * 23 + EditionId.GetHashCode()) * 23 + WidgetId.GetHashCode()) * 23 + X.GetHashCode()) * 23 + Y.GetHashCode()) * 23 + Width.GetHashCode()) * 23 + Height.GetHashCode()) * 23 + (Icon?.GetHashCode() ?? 0);
    }

    public override bool Equals(object obj)
    {
      // Icon compares by value, and two null icons count as equal.
      return obj is WidgetControl other 
             && Id == other.Id 
             && EditionId == other.EditionId 
             && WidgetId == other.WidgetId 
             && X == other.X 
             && Y == other.Y
             && Width == other.Width
             && Height == other.Height
             && Icon == other.Icon;
    }

    public WidgetControl CreateCopy()
    {
      // The copy is a new unmanaged object, so it can be edited or added to a Realm without
      // changing the source.
      return new WidgetControl()
      {
        Id = Id,
        X = X,
        Y = Y,
        Width = Width,
        Height = Height,
        Icon = Icon,
        EditionId = EditionId,
        WidgetId = WidgetId
      };
    }

  }
}

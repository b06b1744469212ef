/*
 * A persisted, JSON-mapped control drawn on a widget, with position, size and an icon. EditionId
 * and WidgetId have no JSON mapping and are assigned apart from deserialization. Equals,
 * GetHashCode and CreateCopy all cover the same eight fields.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace DorleVan.Models.Editions.Widgets
{
	/// <summary>
	/// Only the members marked with JsonProperty are read or written.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    public class WidgetControl : RealmObject, IRepositoryItem<long>, ICanBeCopied<WidgetControl>
	{
		[PrimaryKey, JsonProperty("id"), DoNotNotify]
		public long Id { get; set; }

		[JsonProperty("x"), DoNotNotify]
		public int X { get; set; }

		[JsonProperty("y"), DoNotNotify]
		public int Y { get; set; }

		[JsonProperty("width"), DoNotNotify]
		public int Width { get; set; }

		[JsonProperty("height"), DoNotNotify]
		public int Height { get; set; }

		[JsonProperty("icon"), DoNotNotify]
        public string Icon { get; set; }

        /// <summary>
        /// Not mapped from JSON, so it stays 0 after deserializing until the caller assigns it.
        /// </summary>
        [DoNotNotify]
		public long EditionId { get; set; }

        [DoNotNotify]
		public long WidgetId { get; set; }

		public override string ToString()
        {
            return string.Format(string.Format("[WidgetControl: Id={0}, EditionId={1}, WidgetId={2}]", Id, EditionId, WidgetId));
        }

        /// <summary>
        /// Same field set as Equals. Icon has no default, so a null Icon is hashed as zero.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((((17 * 23) + Id.GetHashCode()) * 23 + EditionId.GetHashCode()) * 23 + WidgetId.GetHashCode()) * 23 + X.GetHashCode()) * 23 + Y.GetHashCode()) * 23 + Width.GetHashCode()) * 23 + Height.GetHashCode()) * 23 + (Icon == null ? 0 : Icon.GetHashCode());
        }

        public override bool Equals(object obj)
        {
			WidgetControl widgetControl = obj as WidgetControl;
			if (widgetControl != null)
			{
				// The icon strings are compared by value, and two null icons count as equal.
				return (Id == widgetControl.Id &&
					EditionId == widgetControl.EditionId &&
					WidgetId == widgetControl.WidgetId &&
					X == widgetControl.X &&
					Y == widgetControl.Y &&
					Width == widgetControl.Width &&
					Height == widgetControl.Height &&
					Icon == widgetControl.Icon);
			}
			return false;
        }

        public WidgetControl CreateCopy()
		{
			// Every field is copied into a new instance, so the copy equals the original under
			// Equals.
			return new WidgetControl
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

        /// <summary>
        /// Realm and Json.NET create instances through this constructor, and Preserve keeps it from
        /// being stripped.
        /// </summary>
        [Preserve]
        public WidgetControl() : base()
        {
        }
	}
}

using System;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Tabs
{
    /// <summary>
    /// A tab that is used in the product content apps.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Tab : RealmObject, IRepositoryItem<long>, ICanBeCopied<Tab>
    {
        /// <summary>
        /// Realm and Json.NET both build instances through this parameterless constructor, and
        /// Preserve keeps the linker from stripping it. It leaves MetaData null.
        /// </summary>
        [Preserve]
        public Tab() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tab"/> class.
        /// </summary>
        /// <param name="id">The numeric id of the tab.</param>
        /// <param name="position">The position of the tab-</param>
        /// <param name="label">The label of the tab.</param>
        /// <param name="type">The type of the tab.</param>
        /// <param name="metaData">The tabs metadata.</param>
        public Tab(long id = default(long), int position = default(int), string label = default(string),
            TabType type = TabType.Unknown, TabMetaData metaData = null)
        {
            Id = id;
            Position = position;
            Label = label;
            // The enum is stored as its string form, so Realm and the "type" JSON field hold the
            // same text. Type converts it back on every read.
            Type_ = type.AsString();
            // MetaData is never null after this constructor, unlike instances made by the
            // parameterless one.
            MetaData = metaData ?? new TabMetaData();
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        public Tab CreateCopy()
        {
            // The copy gets its own MetaData instance. A null MetaData comes back as an empty
            // TabMetaData, because the constructor fills it in.
            return new Tab(Id, Position, Label, Type, MetaData?.CreateCopy());
        }

        public override int GetHashCode()
        {
            // Must use the same fields as Equals. MetaData takes part through its own value-based
            // hash.
            return (Id, Position, Label, Type, MetaData).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is Tab o)
            {
                // MetaData is compared by value through TabMetaData.Equals. Label compares
                // ordinally and case-sensitively.
                return (Id, Position, Label, Type, MetaData).Equals((o.Id, o.Position, o.Label, o.Type, o.MetaData));
            }

            return false;
        }

        public override string ToString()
        {
            return $"[{nameof(Tab)}: {nameof(Id)}={Id}, {nameof(Position)}={Position}, {nameof(Type)}={Type}, {nameof(MetaData)}={MetaData}]";
        }

        /// <summary>
        /// Gets the tab id.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets the position of the tab.
        /// </summary>
        [JsonProperty(PropertyName = "position")]
        public int Position { get; private set; }

        /// <summary>
        /// Gets the label of the tab.
        /// </summary>
        [JsonProperty(PropertyName = "label")]
        public string Label { get; private set; }

        /// <summary>
        /// Gets the type of the tab.
        /// </summary>
        [JsonProperty(PropertyName = "type")] private string Type_ { get; set; }

        /// <summary>
        /// Type is computed from Type_, so it is left out of JSON. Having no setter, it is also not
        /// stored by Realm.
        /// </summary>
        [JsonIgnore]
        public TabType Type => TabTypeExtensions.ToTabType(Type_);

        /// <summary>
        /// Gets the metadata of the tab.
        /// </summary>
        [JsonProperty(PropertyName = "metadata")]
        public TabMetaData MetaData { get; private set; }
    }
}

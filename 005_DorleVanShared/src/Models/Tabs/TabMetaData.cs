using System;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Tabs
{
    /// <summary>
    /// Additional metadata a tab can have.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TabMetaData : RealmObject, ICanBeCopied<TabMetaData>
    {
        /// <summary>
        /// Used by Realm and Json.NET. Preserve keeps the linker from removing it.
        /// </summary>
        [Preserve]
        public TabMetaData() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TabMetaData"/> class.
        /// </summary>
        /// <param name="categoryId">The category id of the tab.</param>
        /// <param name="url">The ulr of a tab.</param>
        public TabMetaData(long categoryId = default(long), string url = default(string), bool isExternal = default(bool))
        {
            // CategoryId defaults to 0 here. It also stays 0 when the JSON has null for
            // category_id, because that property ignores nulls.
            CategoryId = categoryId;
            Url = url;
            IsExternal = isExternal;
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        public TabMetaData CreateCopy()
        {
            return new TabMetaData(CategoryId, Url, IsExternal);
        }

        public override int GetHashCode()
        {
            return (CategoryId, Url, IsExternal).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is TabMetaData o)
            {
                // All three fields must match, and Url compares ordinally and case-sensitively.
                // Keep these fields in step with GetHashCode.
                return (CategoryId, Url, IsExternal).Equals((o.CategoryId, o.Url, o.IsExternal));
            }

            return false;
        }

        public override string ToString()
        {
            return $"[{nameof(TabMetaData)}: {nameof(CategoryId)}={CategoryId}, {nameof(Url)}={Url}]";
        }

        /// <summary>
        /// Gets the category id.
        /// </summary>
        [JsonProperty(PropertyName = "category_id", NullValueHandling = NullValueHandling.Ignore)]
        public long CategoryId { get; private set; }

        /// <summary>
        /// Gets the url.
        /// </summary>
        [JsonProperty(PropertyName = "url")]
        public string Url { get; private set; }

        /// <summary>
        /// A missing "external" field leaves this false.
        /// </summary>
        [JsonProperty(PropertyName = "external")]
        public bool IsExternal { get; private set; }
    }
}

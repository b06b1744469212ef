/*
 * Realm-stored holder of widget data in three parts: a shared part kept in Realm, and iOS and
 * Android parts that are filled from JSON but marked Ignored. Realm never stores the platform
 * parts, so they live only on this C# instance. The shared property switches between a field and
 * Realm's accessor depending on whether the object is managed. HasData, CreateCopy, Equals and
 * GetHashCode treat all three parts alike and tolerate any of them being null.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Editions.Widgets
{
    [Preserve(AllMembers = true)]
    public sealed class WidgetDataHolder : RealmObject, ICanBeCopied<WidgetDataHolder>
    {
        /// <summary>
        /// Used only while the holder is unmanaged.
        /// </summary>
        private SharedWidgetData? _sharedWidgetData;

        [Preserve]
        public WidgetDataHolder()
        {
        }

        public WidgetDataHolder(SharedWidgetData sharedWidgetData)
        {
            SharedWidgetData = sharedWidgetData;
        }

        [JsonProperty("shared")]
        [DoNotNotify]
        public SharedWidgetData? SharedWidgetData
        {
            // Managed reads fetch the linked object from Realm and cast it through RealmObjectBase
            // to the concrete type.
            get => !IsManaged ? _sharedWidgetData : (SharedWidgetData?)(RealmObjectBase?)GetValue(nameof(SharedWidgetData));
            private set
            {
                if (!IsManaged)
                {
                    _sharedWidgetData = value;
                    RaisePropertyChanged(nameof(SharedWidgetData));
                }
                else
                {
                    SetValue(nameof(SharedWidgetData), value);
                }
            }
        }

        /// <summary>
        /// Private setters still receive JSON values because JsonProperty lets Newtonsoft use
        /// non-public setters.
        /// </summary>
        [Ignored]
        [JsonProperty("ios")]
        public PlatformWidgetData iOSWidgetData { get; private set; }

        [Ignored]
        [JsonProperty("android")]
        public PlatformWidgetData AndroidWidgetData { get; private set; }

        public bool HasData
        {
            get
            {
                return SharedWidgetData?.HasData == true || iOSWidgetData?.HasData == true ||
                       AndroidWidgetData?.HasData == true;
            }
        }

        /// <summary>
        /// Each part is copied through its own CreateCopy into a new unmanaged holder; null parts
        /// stay null.
        /// </summary>
        public WidgetDataHolder CreateCopy()
        {
            return new WidgetDataHolder()
            {
                SharedWidgetData = SharedWidgetData?.CreateCopy(), iOSWidgetData = iOSWidgetData?.CreateCopy(),
                AndroidWidgetData = AndroidWidgetData?.CreateCopy()
            };
        }

        public override int GetHashCode()
        {
            // Null parts are skipped instead of being mixed in. For example, only a shared part
            // with hash 5 gives 17*23+5 = 396.
            var hash = 17;
            hash = SharedWidgetData == null ? hash : hash * 23 + SharedWidgetData.GetHashCode();
            hash = iOSWidgetData == null ? hash : hash * 23 + iOSWidgetData.GetHashCode();
            hash = AndroidWidgetData == null ? hash : hash * 23 + AndroidWidgetData.GetHashCode();
            
            return hash;
        }

        public override bool Equals(object? obj)
        {
            // Static object.Equals treats two nulls as equal and otherwise defers to each part's
            // own Equals.
            return obj is WidgetDataHolder widgetDataHolder &&
                   Equals(SharedWidgetData, widgetDataHolder.SharedWidgetData) &&
                   Equals(iOSWidgetData, widgetDataHolder.iOSWidgetData) &&
                   Equals(AndroidWidgetData, widgetDataHolder.AndroidWidgetData);
        }
    }
}

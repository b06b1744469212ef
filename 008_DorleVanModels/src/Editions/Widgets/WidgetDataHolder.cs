/*
 * Realm object that groups widget data into a shared part plus separate iOS and Android parts, as
 * read from JSON. Only the shared part is persisted; the platform parts are Ignored by Realm and
 * live only on instances that were deserialized or copied. HasData, copying, hashing and equality
 * all treat the three parts alike and tolerate nulls. The nested RealmHelper adds the shared
 * object to the realm before linking it.
 */
using System;
using Newtonsoft.Json;
using DorleVan.Models.CustomValidations;
using DorleVan.Utility;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Editions.Widgets
{
    #pragma warning disable RCS1102 // Make class static.
    [Preserve (AllMembers = true)]
    [Woven (typeof (RealmHelper))]
    #pragma warning restore RCS1102 // Make class static.
    public sealed class WidgetDataHolder : RealmObject, ICanBeCopied<WidgetDataHolder>
    {
        /// <summary>
        /// Backing value used while the holder is unmanaged. Once the holder is attached, the
        /// property reads and writes the realm link instead.
        /// </summary>
        private SharedWidgetData _sharedWidgetData;

        [Preserve]
        public WidgetDataHolder ()
        {
        }

        public WidgetDataHolder (SharedWidgetData sharedWidgetData)
        {
            SharedWidgetData = sharedWidgetData;
        }

        /// <summary>
        /// The setter is private, so the value comes from the constructor, JSON or CreateCopy.
        /// Newtonsoft.Json can use a private setter on a JsonProperty member.
        /// </summary>
        [JsonProperty ("shared"), DoNotNotify, Realms.Preserve, WovenProperty]
        public SharedWidgetData SharedWidgetData {
            get {
                return IsManaged ? (SharedWidgetData)GetValue(nameof(SharedWidgetData)) : _sharedWidgetData;
            }
            private set
            {
                if (IsManaged)
                {
                    SetValue(nameof(SharedWidgetData), value);
                }
                else
                {
                    _sharedWidgetData = value;
                    RaisePropertyChanged (nameof (SharedWidgetData));
                }
            }
        }


        /// <summary>
        /// Not stored by Realm, so a holder read back from a realm does not restore this or
        /// AndroidWidgetData.
        /// </summary>
        [Ignored, JsonProperty ("ios")]
        public PlatformWidgetData iOSWidgetData { get; private set; }

        [Ignored, JsonProperty ("android")]
        public PlatformWidgetData AndroidWidgetData { get; private set; }

        /// <summary>
        /// True if any part that is present reports data. With all three parts null, the result is
        /// false.
        /// </summary>
        public bool HasData {
            get {
                return (
                    (SharedWidgetData != null && SharedWidgetData.HasData)
                    || (iOSWidgetData != null && iOSWidgetData.HasData)
                    || (AndroidWidgetData != null && AndroidWidgetData.HasData)
                );
            }
        }

        /// <summary>
        /// Deep-copies each part through its own CreateCopy and keeps nulls as nulls. The result is
        /// a new, unmanaged holder.
        /// </summary>
        public WidgetDataHolder CreateCopy ()
        {
            return new WidgetDataHolder {
                SharedWidgetData = SharedWidgetData?.CreateCopy (),
                iOSWidgetData = iOSWidgetData?.CreateCopy (),
                AndroidWidgetData = AndroidWidgetData?.CreateCopy ()
            };
        }

        /// <summary>
        /// Starts at 17 and folds each non-null part in as hash·23 + part hash, skipping null
        /// parts. Two holders that are equal under Equals therefore hash alike.
        /// </summary>
        public override int GetHashCode ()
        {
            var hash = 17;
            hash = SharedWidgetData == null ? hash : hash * 23 + SharedWidgetData.GetHashCode();
            hash = iOSWidgetData == null ? hash : hash * 23 + iOSWidgetData.GetHashCode();
            hash = AndroidWidgetData == null ? hash : hash * 23 + AndroidWidgetData.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Object.Equals handles nulls, so parts that are both null count as equal. A non-holder
        /// argument gives false.
        /// </summary>
        public override bool Equals (object obj)
        {
            if (obj is WidgetDataHolder widgetData)
            {
                return (
                    Object.Equals (SharedWidgetData, widgetData.SharedWidgetData) &&
                    Object.Equals (iOSWidgetData, widgetData.iOSWidgetData) &&
                    Object.Equals (AndroidWidgetData, widgetData.AndroidWidgetData)
                );
            }

            return false;
        }

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper ()
            {
            }

            /// <summary>
            /// Realm calls this to materialize stored holders. It uses the parameterless
            /// constructor.
            /// </summary>
            public IRealmObjectBase CreateInstance () => new WidgetDataHolder ();

            public ManagedAccessor CreateAccessor () => null;

            /// <summary>
            /// The shared object is added to the holder's realm first, with the same update flag.
            /// Only then is it assigned through the setter, which stores the link in its managed
            /// branch. The platform parts are not touched.
            /// </summary>
            [Preserve]
            public void CopyToRealm (IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var holder = (WidgetDataHolder)instance;
                if (holder._sharedWidgetData != null)
                {
                    holder.Realm.Add (holder._sharedWidgetData, update);
                }
                holder.SharedWidgetData = holder._sharedWidgetData;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue (IRealmObjectBase instance, out object value)
            {
                // Holders have no primary key, so this always reports none.
                value = null;
                return false;
            }
        }
    }
}

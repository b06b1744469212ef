/*
 * Holds a list of content items as a Realm object with a hand-written weaving helper. While
 * unmanaged, the list lives in the backing field; once managed, the getter loads Realm's list
 * lazily.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Realms;

namespace DorleVan.Shared.Models.Contents;

[UsedImplicitly]
[Preserve(true, false)]
[Woven(typeof(RealmHelper))]
public sealed class ContentsEmbedded : RealmObject, ICanBeCopied<ContentsEmbedded>
{
    private IList<ContentItem> _ContentItems;

    [Preserve]
    public ContentsEmbedded()
    {
        // Default constructor required by Realm compiled bindings
    }

    public ContentsEmbedded(IList<ContentItem> contentItems = null)
    {
        _ContentItems = contentItems;
    }

	[Newtonsoft.Json.JsonProperty("contents")]
    [Preserve]
    [WovenProperty]
	public IList<ContentItem> ContentItems
	{
        get
        {
            if (_ContentItems == null)
            {
                // A null backing field means the managed Realm list must be fetched; CopyToRealm
                // relies on this.
                _ContentItems = GetListValue<ContentItem>("ContentItems");
            }

            return _ContentItems;
        }
    }

    private class RealmHelper : Realms.Weaving.IRealmObjectHelper
    {
        [Preserve]
        public RealmHelper()
        {
        }

        public IRealmObjectBase CreateInstance()
        {
            return new ContentsEmbedded();
		}

		public ManagedAccessor CreateAccessor()
		{
            return null;
		}

		[Preserve]
		public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
		{
            var obj = (ContentsEmbedded)instance;

			var backingContentItems = obj._ContentItems;
			// Clearing the field makes the getter return Realm's managed list, which is then
			// filled from the saved unmanaged items.
			obj._ContentItems = null; // Temporarily remove
			backingContentItems.PopulateCollection(obj.ContentItems, update, skipDefaults);
		}

		[Preserve]
		public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
		{
			// The type has no primary key, so there is no key value to report.
			value = null;
			return false;
		}
	}

    public ContentsEmbedded CreateCopy()
    {
        // Deep-copies each item into a new unmanaged list; a null list stays null.
        return new ContentsEmbedded(ContentItems?.Select(x => x.CreateCopy())?.ToList());
    }
}

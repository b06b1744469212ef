/*
 * Wraps a list of content items as a Realm object that Json.NET fills from a contents array.
 * ContentItems returns the list passed to the constructor; when none was given, it fetches Realm's
 * list once and caches it in the field. CreateCopy copies each item into a new unmanaged wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Realms;

namespace DorleVan.Models.Contents
{
    [Preserve(AllMembers = true)]
    public sealed class ContentsEmbedded : RealmObject, ICanBeCopied<ContentsEmbedded>
    {
        private IList<ContentItem> _contentItems;

        [Preserve]
        public ContentsEmbedded()
        {
        }

        public ContentsEmbedded(IList<ContentItem> contentItems = null)
        {
            _contentItems = contentItems;
        }

        [Newtonsoft.Json.JsonProperty("contents")]
        public IList<ContentItem> ContentItems => _contentItems ?? (_contentItems = GetListValue<ContentItem>(nameof(ContentItems)));

        public ContentsEmbedded CreateCopy()
        {
            return new ContentsEmbedded(ContentItems?.Select(x => x.CreateCopy()).ToList());
        }
    }
}

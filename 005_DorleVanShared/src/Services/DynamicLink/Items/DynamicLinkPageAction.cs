/*
 * Immutable dynamic link action that names a page by two identifiers, its edition and the page
 * itself, both fixed at construction.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkPageAction : IDynamicLinkAction
    {
        public long EditionId { get; }

        public long PageId { get; }

        public DynamicLinkPageAction(long editionId, long pageId)
        {
            EditionId = editionId;
            PageId = pageId;
        }
    }
}

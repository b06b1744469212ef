/*
 * Immutable dynamic link action holding one edition identifier, which is set once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkReaderAction : IDynamicLinkAction
    {
        public long EditionId { get; }

        public DynamicLinkReaderAction(long editionId)
        {
            EditionId = editionId;
        }
    }
}

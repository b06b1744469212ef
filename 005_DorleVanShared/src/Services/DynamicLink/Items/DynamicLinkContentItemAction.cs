/*
 * Immutable dynamic link action that pairs an edition identifier with a content token string. Both
 * values are set once in the constructor and then only read.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkContentItemAction : IDynamicLinkAction
    {
        public long EditionId { get; }

        public string ContentToken { get; }

        public DynamicLinkContentItemAction(long editionId, string contentToken)
        {
            EditionId = editionId;
            ContentToken = contentToken;
        }
    }
}

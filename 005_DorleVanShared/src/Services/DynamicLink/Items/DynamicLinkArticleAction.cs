/*
 * Immutable dynamic link action holding one article identifier, which is set once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkArticleAction : IDynamicLinkAction
    {
        public long ArticleId { get; }

        public DynamicLinkArticleAction(long articleId)
        {
            ArticleId = articleId;
        }
    }
}

/*
 * Immutable dynamic link action holding one article category identifier, which is set once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkArticleCategoryAction : IDynamicLinkAction
    {
        public long CategoryId { get; }

        public DynamicLinkArticleCategoryAction(long categoryId)
        {
            CategoryId = categoryId;
        }
    }
}

/*
 * Immutable dynamic link action holding one cover category identifier, which is set once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkCoverCategoryAction : IDynamicLinkAction
    {
        public long CategoryId { get; }

        public DynamicLinkCoverCategoryAction(long categoryId)
        {
            CategoryId = categoryId;
        }
    }
}

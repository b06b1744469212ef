/*
 * Dynamic-link action that only holds a category identifier, set once at construction.
 */
namespace DorleVan.Services.DynamicLink.Items
{
    public sealed class DynamicLinkCategoryAction : IDynamicLinkAction
    {
        public long CategoryId { get; }

        public DynamicLinkCategoryAction(long categoryId) 
            => CategoryId = categoryId;
    }
}

/*
 * Immutable dynamic link action holding one kiosk file category identifier, which is set once by
 * its constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkKioskFileCategoryAction : IDynamicLinkAction
    {
        public long CategoryId { get; }

        public DynamicLinkKioskFileCategoryAction(long categoryId)
        {
            CategoryId = categoryId;
        }
    }
}

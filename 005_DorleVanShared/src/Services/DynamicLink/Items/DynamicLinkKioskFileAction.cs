/*
 * Immutable dynamic link action holding one kiosk file identifier, which is set once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkKioskFileAction : IDynamicLinkAction
    {
        public long KioskFileId { get; }

        public DynamicLinkKioskFileAction(long kioskFileId)
        {
            KioskFileId = kioskFileId;
        }
    }
}

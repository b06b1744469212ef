/*
 * Immutable dynamic link action holding a kiosk view string, which is assigned once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkKioskAction : IDynamicLinkAction
    {
        public string View { get; }

        public DynamicLinkKioskAction(string view)
        {
            View = view;
        }
    }
}

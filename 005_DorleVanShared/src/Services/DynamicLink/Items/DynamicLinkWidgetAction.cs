/*
 * Read-only dynamic link action holding a widget identifier. It is not sealed, so the text widget
 * action extends it.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public class DynamicLinkWidgetAction : IDynamicLinkAction
    {
        public long WidgetId { get; }

        public DynamicLinkWidgetAction(long widgetId)
        {
            WidgetId = widgetId;
        }
    }
}

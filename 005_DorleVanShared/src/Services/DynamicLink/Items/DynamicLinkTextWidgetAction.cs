/*
 * Widget dynamic link action that adds a read-only locale string to the inherited widget
 * identifier, which it passes to the base constructor.
 */
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkTextWidgetAction : DynamicLinkWidgetAction
    {
        public string Locale { get; }

        public DynamicLinkTextWidgetAction(long widgetId, string locale) : base(widgetId)
        {
            Locale = locale;
        }
    }
}

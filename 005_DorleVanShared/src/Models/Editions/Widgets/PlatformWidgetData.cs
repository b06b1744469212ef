/*
 * Copyable widget data that carries nothing, so HasData is always false and every copy is empty.
 */
using Realms;

namespace DorleVan.Shared.Models.Editions.Widgets;

public sealed class PlatformWidgetData : ICanBeCopied<PlatformWidgetData>
{
    public PlatformWidgetData() { }

    public bool HasData => false;

    public PlatformWidgetData CreateCopy()
        => new PlatformWidgetData();
}

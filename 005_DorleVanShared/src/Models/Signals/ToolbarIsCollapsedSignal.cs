/*
 * Carries whether the toolbar is collapsed, as a sealed record compared by value.
 */
namespace DorleVan.Shared.Models.Signals
{
    public sealed record ToolbarIsCollapsedSignal(bool IsCollapsed);
}

/*
 * Immutable message reporting whether the toolbar is collapsed, set once at construction.
 */
namespace DorleVan.Models.Signals
{
    public sealed class ToolbarIsCollapsedSignal
    {
        public ToolbarIsCollapsedSignal(bool isCollapsed)
        {
            IsCollapsed = isCollapsed;
        }

        public bool IsCollapsed { get; }
    }
}

/*
 * Immutable message giving whether the main view's progress indicator should be visible.
 */
namespace DorleVan.Models.Signals
{
    public sealed class ToggleMainViewProgressIndicatorSignal
    {
        public ToggleMainViewProgressIndicatorSignal(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; }
    }
}

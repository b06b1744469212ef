/*
 * Immutable message naming the MainViewTab that was selected, fixed at construction.
 */
namespace DorleVan.Models.Signals
{
    public sealed class SelectMainViewTabSignal
    {
        public SelectMainViewTabSignal(MainViewTab selectedTab)
        {
            SelectedTab = selectedTab;
        }

        public MainViewTab SelectedTab { get; }
    }
}

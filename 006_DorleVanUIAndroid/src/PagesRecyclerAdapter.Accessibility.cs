using DorleVan.Shared.Models.Editions.Pages;

namespace DorleVan.UI.Android;

public partial class PagesRecyclerAdapter
{
    /// <summary>
    /// A cell reads as its page number, whether or not the number label is shown.
    /// </summary>
    private static void SetupAccessibility(ViewHolder viewHolder, IPage page)
    {
        viewHolder.ItemView.SetAccessibilityLabel(page.Position.ToString());
        viewHolder.ItemView.SetAccessibilityHint(Translations.acc_hint_page_cell);
        viewHolder.PageNumberLabel.SetIsAccessible(false);
    }
}

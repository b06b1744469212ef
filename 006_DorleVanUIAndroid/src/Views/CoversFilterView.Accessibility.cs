using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Accessibility;
using Splat;
using TreeMenuView.Shared.Models;

namespace DorleVan.UI.Android.Views;

public sealed partial class CoversFilterView
{
    /// <summary>
    /// A leaf gets the plain category announcement; a node with children also reads their count.
    /// </summary>
    private void AnnounceSelectedNode(TreeNode<CoverCategory, long> node)
        => Locator.Current.GetService<IAccessibilityService>()!.AnnounceForAccessibility(
            node.ChildNodes.Count == 0
                ? Translations.acc_announcement_category.WithParams(node.Data.Name)
                : Translations.acc_announcement_category_with_subs.WithParams(node.Data.Name, node.ChildNodes.Count.ToString()));
}

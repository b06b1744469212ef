using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Services.Accessibility;
using Splat;
using TreeMenuView.Shared.Models;

namespace DorleVan.UI.Android.Views
{
    public sealed partial class ArticlesFilterView
    {
        /// <summary>
        /// A leaf gets the plain category announcement; a node with children also reads their
        /// count.
        /// </summary>
        private void AnnounceSelectedNode(TreeNode<ArticleCategory, long> node)
            => Locator.Current.GetService<IAccessibilityService>()!.AnnounceForAccessibility(
                node.ChildNodes.Count == 0
                    ? Translations.acc_announcement_category.WithParams(node.Data.Title)
                    : Translations.acc_announcement_category_with_subs.WithParams(node.Data.Title, node.ChildNodes.Count.ToString()));
    }
}

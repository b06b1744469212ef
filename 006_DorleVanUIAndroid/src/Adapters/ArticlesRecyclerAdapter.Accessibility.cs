using DorleVan.Shared.Models.Articles;

namespace DorleVan.UI.Android.Adapters;

public sealed partial class ArticlesRecyclerAdapter
{
    /// <summary>
    /// The row reads as one item: "Article, title, publish date"; its texts are not read again
    /// on their own.
    /// </summary>
    private static void SetupAccessibility(ViewHolder holder, Article article)
    {
        holder.ItemView.SetAccessibilityLabel($"{Translations.acc_label_article}, {article.Title}, {article.PublishedAtAsString}");
        holder.ItemView.SetAccessibilityHint(Translations.acc_hint_article);
        holder.TitleLabel.SetIsAccessible(false);
        holder.PublishAtLabel.SetIsAccessible(false);
    }
}

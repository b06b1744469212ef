/*
 * Delegate signature for building an article view model from one Article.
 */
using DorleVan.Shared.Models.Articles;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate IArticleViewModel ArticleViewModelFactory(Article article);
}

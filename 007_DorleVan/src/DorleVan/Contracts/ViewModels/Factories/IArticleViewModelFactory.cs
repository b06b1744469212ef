/*
 * Delegate signature for building an article view model from one Article.
 */
using DorleVan.Models.Articles;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate IArticleViewModel ArticleViewModelFactory(Article article);
}

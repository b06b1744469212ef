/*
 * Declares a disposable article repository in which Get methods return observables of article
 * lists or single articles, while Fetch methods return Unit observables that only signal
 * completion or failure of loading.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Articles;
using DorleVan.Models.Categories;

namespace DorleVan.Contracts.Repositories
{
    public interface IArticlesRepository : IDisposable
    {
        IObservable<IList<Article>> GetAllArticles();

        IObservable<IList<Article>> GetArticlesOfCategory(ArticleCategory category);

        /// <summary>
        /// Takes a params array, so callers can pass one id, several ids or a ready array.
        /// </summary>
        IObservable<IList<Article>> GetArticlesByIds(params long[] articleIds);

        IObservable<Article> GetArticle(long articleId);

        IObservable<Unit> FetchArticlesPageOfCategory(ArticleCategory category);

        IObservable<Unit> FetchNextArticlesPageOfCategory(ArticleCategory category);

        IObservable<Unit> FetchArticle(long articleId);

        IObservable<Unit> FetchArticleIfNotAvailable(long articleId);

        IObservable<ArticleAuthorizeResponse> AuthorizeArticle(string contentUrl);

        /// <summary>
        /// An observable rather than a plain bool, so subscribers can follow the fetching state as
        /// it changes.
        /// </summary>
        IObservable<bool> IsFetchingData { get; }

        void PersistArticles(params Article[] articles);
    }
}

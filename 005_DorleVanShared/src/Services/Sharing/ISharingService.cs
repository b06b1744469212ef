/*
 * Sharing contract for the app, an article, several covers, a page, a text widget in a language, a
 * file path or a content item, each returning an observable of Unit.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Services.Sharing
{
    public interface ISharingService
    {
        IObservable<Unit> ShareApp();

        IObservable<Unit> ShareArticle(Article article);

        /// <summary>
        /// Covers are the only share that takes several items at once.
        /// </summary>
        IObservable<Unit> ShareCovers(IEnumerable<Cover> covers);

        IObservable<Unit> SharePage(IPage page);

        IObservable<Unit> ShareTextWidget(Widget widget, string language);

        IObservable<Unit> ShareFile(string filePath);

        IObservable<Unit> ShareContentItem(ContentItem contentItem);
    }
}

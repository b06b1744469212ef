/*
 * Main tab view model for articles: flags for the progress indicator, empty-list text and filter
 * flap, the article list, the current category, and commands to fetch the category's page, the
 * next page and TORDENIA data.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Categories;

namespace DorleVan.Shared.ViewModels
{
    public interface IArticlesViewModel : IMainTabViewModel
    {
        bool ShowsProgressIndicator { get; }

        bool ShowsNoArticlesAvailableText { get; }

        bool ShowsFilterFlapView { get; }

        IList<Article> Articles { get; }

        /// <summary>
        /// Clicked item indices are pushed in through a write-only observable.
        /// </summary>
        IObservable<int> ClickedItemIndex { set; }

        ArticleCategory CurrentCategory { get; }

        ReactiveCommandBase<System.Reactive.Unit,System.Reactive.Unit> FetchArticlesPageOfCurrentCategoryCommand { get; }

        ReactiveCommandBase<System.Reactive.Unit,System.Reactive.Unit> FetchNextArticlesPageCommand { get; }

        ReactiveCommandBase<System.Reactive.Unit,System.Reactive.Unit> FetchTORDENIADataCommand { get; }
    }
}

/*
 * Backs the articles tab with progress, empty-state and filter-flap flags, the article list and
 * the current category. Commands fetch the current category's page and the next page. Clicked
 * indexes arrive through a write-only observable.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Articles;
using DorleVan.Models.Categories;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IArticlesViewModel : IReactiveObject, IMainTabViewModel
    {
        bool ShowsProgressIndicator { get; }

        bool ShowsNoArticlesAvailableText { get; }

        bool ShowsFilterFlapView { get; }


        IList<Article> Articles { get; }

        IObservable<int> ClickedItemIndex { set; }

        ArticleCategory CurrentCategory { get; }


        ReactiveCommandBase<Unit, Unit> FetchArticlesPageOfCurrentCategoryCommand { get; }

        ReactiveCommandBase<Unit, Unit> FetchNextArticlesPageCommand { get; }
    }
}

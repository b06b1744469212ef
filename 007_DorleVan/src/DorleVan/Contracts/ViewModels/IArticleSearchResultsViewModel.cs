/*
 * Receives clicked article search results through a write-only observable set from outside.
 */
using System;
using System.Reactive;

using DorleVan.Models.Search;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IArticleSearchResultsViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        IObservable<SearchResult> ClickedSearchResults { set; }
    }
}

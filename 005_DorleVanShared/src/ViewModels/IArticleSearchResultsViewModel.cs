/*
 * Search results view model that receives clicked results through a write-only observable
 * property.
 */
using System;
using ReactiveUI;
using DorleVan.Shared.Models.Search;

namespace DorleVan.Shared.ViewModels
{
    public interface IArticleSearchResultsViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        IObservable<SearchResult> ClickedSearchResults { set; }
    }
}

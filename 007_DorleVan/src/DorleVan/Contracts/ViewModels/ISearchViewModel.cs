/*
 * Contract for searching across the main tabs: queries arrive as a set-only stream, IsSearching
 * reports activity, and CancelSearch stops a search.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models;
using DorleVan.Models.Editions;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ISearchViewModel : IDisposable, IActivatableViewModel
    {
        void CancelSearch();

        IList<MainViewTab> Tabs { get; }

        IObservable<string> SearchQueries { set; }
        IObservable<bool> IsSearching { get; }
    }
}

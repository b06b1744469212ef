/*
 * Search screen contract: the view pushes query strings in through a setter-only observable and
 * reads back searching state, tab types and a caps flag.
 */
using DorleVan.Shared.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface ISearchViewModel : IDisposable, IActivatableViewModel
    {
        void CancelSearch();

        IList<TabType> TabTypes { get; }

        IObservable<string> SearchQueries { set; }
        IObservable<bool> IsSearching { get; }

        bool IsTabsAllCaps { get; }
    }
}

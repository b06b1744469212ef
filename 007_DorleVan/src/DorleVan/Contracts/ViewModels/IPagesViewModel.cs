/*
 * Contract for a page list: the Pages, a stream of indexes to reload, and a way to hand in clicked
 * page indexes.
 */
using System;
using System.Collections.Generic;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IPagesViewModel : IDisposable, IActivatableViewModel
    {
        IList<Page> Pages { get; }
        IObservable<int> ItemAtIndexToReload { get; }

        /// <summary>
        /// Returns the subscription handle, which the caller keeps and disposes.
        /// </summary>
        IDisposable SetClickedPageIndexes(IObservable<int> clickedPageIndexes);
    }
}

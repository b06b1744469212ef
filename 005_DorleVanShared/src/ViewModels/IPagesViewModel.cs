/*
 * Defines the contract for a list of pages that exposes indexes to reload and takes the view's
 * clicked indexes.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using DorleVan.Shared.Models.Editions.Pages;
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace DorleVan.Shared.ViewModels;

public interface IPagesViewModel : IDisposable, IActivatableViewModel
{
    public IList<Page> Pages { get; }

    public IObservable<int> ItemAtIndexToReload { get; }

    /// <summary>
    /// Returns an IDisposable for the caller to dispose.
    /// </summary>
    public IDisposable SetClickedPageIndexes(IObservable<int> clickedPageIndexes);
}

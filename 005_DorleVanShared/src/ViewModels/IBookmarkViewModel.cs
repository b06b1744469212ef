/*
 * Bookmark list item view model: an int Index, its Bookmark, and a selectable wrapper for
 * selection mode.
 */
using System;
using ReactiveUI;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.ViewModels
{
    public interface IBookmarkViewModel : IReactiveObject, IDisposable
    {
        int Index { get; }

        Bookmark Bookmark { get; }

        ISelectableViewModel SelectableViewModel { get; }
    }
}

/*
 * Wraps one bookmark with its index and a selectable view model.
 */
using System;

using DorleVan.Models.Editions;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IBookmarkViewModel : IReactiveObject, IDisposable
    {
        int Index { get; }

        Bookmark Bookmark { get; }


        ISelectableViewModel SelectableViewModel { get; }
    }
}

/*
 * Reactive, activatable and disposable view model whose only member is its text as HTML.
 */
using System;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ITextViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        string HtmlText { get; }
    }
}

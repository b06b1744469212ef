/*
 * A web text view model bound to one Widget, with a flag for whether its text can be selected.
 */
using System.Reactive;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ITextWidgetViewModel : IWebTextViewModel, IReactiveObject
    {
        Widget Widget { get; }
        bool IsTextSelectable { get; }
    }
}

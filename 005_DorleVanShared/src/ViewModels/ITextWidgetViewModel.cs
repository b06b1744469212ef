using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions.Widgets;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    /// <summary>
    /// Text widget contract built on IWebTextViewModel. It exposes its Widget, display flags and a
    /// predicate over a string pair that decides URL interception. Interceptions come in through a
    /// setter-only observable.
    /// </summary>
    public interface ITextWidgetViewModel: IWebTextViewModel, IReactiveObject, IDisposable, IActivatableViewModel
    {
        Widget Widget { get; }

        bool IsTextSelectable { get; }
        bool IsDarkModeEnabled { get; }
        Func<(string, string), bool> ShouldInterceptUrlFunc { get; }

        IObservable<UrlInterception> UrlInterceptions { set; }
        IObservable<Unit> ReloadWebViewSignals { get; }
    }
}

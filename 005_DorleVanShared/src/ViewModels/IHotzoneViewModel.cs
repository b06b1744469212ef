/*
 * Defines the contract for one tappable hotzone over a reader page. It exposes its widget, page
 * index, rectangle, icon and loading state, a stream of highlight triggers, and a command that
 * produces a widget signal.
 */
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using ReactiveUI;
using System;
using System.Drawing;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IHotzoneViewModel : IDisposable, IActivatableViewModel
{
    public Widget Widget { get; }

    public int PagesIndex { get; }

    public string? IconType { get; }

    public bool HasIcon { get; }

    public bool ShowsProgressIndicator { get; }

    public RectangleF Rect { get; }

    public IObservable<Unit> AnimateHighlightSignals { get; }

    /// <summary>
    /// Executing it yields a ReaderWidgetSignal rather than Unit, which leaves routing of the
    /// signal to the caller.
    /// </summary>
    public ReactiveCommandBase<Unit, ReaderWidgetSignal> CreateWidgetSignal { get; }

    public void AnimateHighlightIfAllowed();
}

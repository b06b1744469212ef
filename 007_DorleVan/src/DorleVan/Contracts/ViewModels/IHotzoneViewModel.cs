/*
 * Contract for one region on a page: a Widget placed at Rect on the page at PagesIndex, with
 * optional icon and progress-indicator state. CreateWidgetSignal turns a Unit input into a
 * ReaderWidgetSignal, and AnimateHighlightSignals carries highlight requests as a Unit stream.
 */
using System;
using System.Drawing;
using System.Reactive;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IHotzoneViewModel : IDisposable, IActivatableViewModel
    {
        Widget Widget { get; }
        int PagesIndex { get; }
        string IconType { get; }
        bool HasIcon { get; }
        bool ShowsProgressIndicator { get; }
        RectangleF Rect { get; }
        IObservable<Unit> AnimateHighlightSignals { get; }

        ReactiveCommandBase<Unit, ReaderWidgetSignal> CreateWidgetSignal { get; }
        /// <summary>
        /// Its condition is left to the implementation, so a call does not promise a highlight.
        /// </summary>
        void AnimateHighlightIfAllowed();
    }
}

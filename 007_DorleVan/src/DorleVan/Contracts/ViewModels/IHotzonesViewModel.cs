/*
 * Contract for the set of hotzones on one page, exposing their view models and a stream of widget
 * signals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DorleVan.Models.Signals;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IHotzonesViewModel : IDisposable, IActivatableViewModel
    {
        IList<IHotzoneViewModel> HotzoneViewModels { get; }
        /// <summary>
        /// Write-only: the view pushes its current zoom scale in.
        /// </summary>
        float ZoomScale { set; }

        IObservable<ReaderWidgetSignal> WidgetSignals { get; }

        /// <summary>
        /// The view hands in a stream of tapped points, and the caller owns the returned
        /// IDisposable.
        /// </summary>
        IDisposable SetTappedCenter(IObservable<PointF> tappedCenter);
    }
}

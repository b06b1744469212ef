/*
 * Defines the contract for a page's set of hotzones, where tap centers and the zoom scale flow in,
 * and hotzone view models and widget signals flow out.
 */
using PointF = System.Drawing.PointF;
using DynamicData;
using DorleVan.Shared.Models.Signals;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorleVan.Shared.ViewModels;

public interface IHotzonesViewModel : IDisposable, IActivatableViewModel
{
    public IDisposable SetTappedCenter(IObservable<PointF> tappedCenter);

    /// <summary>
    /// Write-only: the view pushes the current zoom level.
    /// </summary>
    public float ZoomScale { set; }

    public IList<IHotzoneViewModel> HotzoneViewModels { get; }

    public IObservable<ReaderWidgetSignal> WidgetSignals { get; }
}

/*
 * A hotzone view model whose widget signal is a single ContentWidgetSignal wrapping its widget,
 * emitted at once with no repository lookup, and which answers false when the base class asks
 * whether it should animate.
 */
using System;
using System.Drawing;
using DorleVan.Shared.Models.Editions.Widgets;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Signals;
using System.Reactive.Concurrency;

namespace DorleVan.Shared.ViewModels.Hotzones;

public sealed class ContentHotzoneViewModel : HotzoneViewModel
{
    public ContentHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null)
        : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
    {
        Initialize();
    }

    protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
    {
        return Observable.Return(new ContentWidgetSignal(Widget));
    }

    protected override bool ShouldAnimate()
    {
        return false;
    }
}

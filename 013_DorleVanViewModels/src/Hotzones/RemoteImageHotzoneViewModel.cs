/*
 * Hotzone for a remote image widget. A tap needs no download and no lookup, so the signal is built
 * straight from the widget.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;

#endregion

namespace DorleVan.ViewModels.Hotzones
{
    public sealed class RemoteImageHotzoneViewModel : HotzoneViewModel
    {
        public RemoteImageHotzoneViewModel(
            RectangleF hotzoneRect, int pagesIndex, Widget widget, string iconType, 
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : 
            base(hotzoneRect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            // Emits exactly one ImageWidgetSignal as soon as it is subscribed and then completes.
            return Observable.Return(new ImageWidgetSignal(Widget));
        }
    }
}

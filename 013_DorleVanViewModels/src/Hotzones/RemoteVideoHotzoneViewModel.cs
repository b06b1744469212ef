/*
 * Hotzone for remote video widgets, covering the "remote_video_intern" and "remote_video_extern"
 * types. A tap emits a signal built only from the widget, with no download and no lookup.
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
    public sealed class RemoteVideoHotzoneViewModel : HotzoneViewModel
    {
        public RemoteVideoHotzoneViewModel(
            RectangleF hotzoneRect, int pagesIndex, Widget widget, string iconType, 
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null) :
            base(hotzoneRect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            // Emits one RemoteVideoWidgetSignal right away and then completes.
            return Observable.Return(new RemoteVideoWidgetSignal(Widget));
        }
    }
}

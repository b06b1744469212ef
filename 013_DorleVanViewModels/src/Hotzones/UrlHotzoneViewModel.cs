/*
 * Hotzone for internal, external and YouTube URL widgets. A tap emits a signal built only from the
 * widget.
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
    public sealed class UrlHotzoneViewModel : HotzoneViewModel
    {
        public UrlHotzoneViewModel(
            RectangleF rect, int pagesIndex, Widget widget, string iconType, 
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null) :
            base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            // Emits one UrlWidgetSignal right away and then completes.
            return Observable.Return(new UrlWidgetSignal(Widget));
        }
    }
}

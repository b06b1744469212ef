/*
 * Hotzone whose command emits one HtmlWidgetSignal carrying the widget, with the highlight
 * animation kept on.
 */
using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;

namespace DorleVan.ViewModels.Hotzones
{
    public sealed class HtmlWidgetHotzoneViewModel : HotzoneViewModel
    {
        public HtmlWidgetHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null)
            : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        /// <summary>
        /// Completes right away with exactly one signal.
        /// </summary>
        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() =>
            Observable.Return(new HtmlWidgetSignal(Widget));

        /// <summary>
        /// Gives the same result as the base default, so HTML hotzones do animate their highlight.
        /// </summary>
        protected override bool ShouldAnimate() => true;
    }
}

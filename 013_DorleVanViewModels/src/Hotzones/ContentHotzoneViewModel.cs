/*
 * Hotzone whose command emits a single ContentWidgetSignal carrying the widget, and which turns
 * off the highlight animation the base class offers.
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
    public sealed class ContentHotzoneViewModel : HotzoneViewModel
    {
        public ContentHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null)
            : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        /// <summary>
        /// Completes right away with exactly one signal, so the base command's IsExecuting flag is
        /// true only briefly.
        /// </summary>
        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() =>
            Observable.Return(new ContentWidgetSignal(Widget));

        /// <summary>
        /// With false, AnimateHighlightIfAllowed in the base class never pushes to
        /// AnimateHighlightSignals for content hotzones.
        /// </summary>
        protected override bool ShouldAnimate() => false;
    }
}

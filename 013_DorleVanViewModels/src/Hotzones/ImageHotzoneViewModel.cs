/*
 * Hotzone whose command emits one ImageWidgetSignal carrying the widget, and which turns off the
 * highlight animation.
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
    public sealed class ImageHotzoneViewModel : HotzoneViewModel
    {
        public ImageHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null)
            : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        /// <summary>
        /// Completes right away with exactly one signal.
        /// </summary>
        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() =>
            Observable.Return(new ImageWidgetSignal(Widget));

        /// <summary>
        /// With false, AnimateHighlightIfAllowed never signals for image hotzones.
        /// </summary>
        protected override bool ShouldAnimate() => false;
    }
}

/*
 * Emits an image signal for "image" and "image_clipping" widgets, with the highlight animation
 * turned off.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class ImageHotzoneViewModel : HotzoneViewModel {
        public ImageHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) =>
        Initialize();

		protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() => Observable.Return(new ImageWidgetSignal(Widget));

		/// <summary>
		/// With false, AnimateHighlightIfAllowed emits nothing for image hotzones.
		/// </summary>
		protected override bool ShouldAnimate() => false;
	}
}

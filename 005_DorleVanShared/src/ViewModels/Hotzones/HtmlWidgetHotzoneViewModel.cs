/*
 * Produces an HTML widget signal for "classic" and "gallery" widgets, carrying the copied widget.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class HtmlWidgetHotzoneViewModel : HotzoneViewModel {
        public HtmlWidgetHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) =>
        Initialize();

		protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() => Observable.Return(new HtmlWidgetSignal(Widget));

		/// <summary>
		/// Returns the same value as the base, so the highlight animation stays enabled.
		/// </summary>
		protected override bool ShouldAnimate() => true;
	}
}

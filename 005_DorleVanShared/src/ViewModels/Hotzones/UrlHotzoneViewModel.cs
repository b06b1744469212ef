/*
 * Emits a URL signal for YouTube, internal and external URL widgets, and keeps the highlight
 * animation on.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class UrlHotzoneViewModel : HotzoneViewModel {
        public UrlHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) =>
        Initialize();

		protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() => Observable.Return(new UrlWidgetSignal(Widget));
	}
}

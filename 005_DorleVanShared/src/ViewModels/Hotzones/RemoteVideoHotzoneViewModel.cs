/*
 * Produces a remote video signal holding the copied widget for both internal and external remote
 * video types. Base highlight animation stays on.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class RemoteVideoHotzoneViewModel : HotzoneViewModel {
        public RemoteVideoHotzoneViewModel(RectangleF hotzoneRect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(hotzoneRect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) =>
        Initialize();

		protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() => Observable.Return(new RemoteVideoWidgetSignal(Widget));
	}
}

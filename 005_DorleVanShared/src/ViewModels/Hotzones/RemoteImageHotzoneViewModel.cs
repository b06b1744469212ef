/*
 * Emits the same image signal as a local image hotzone for "remote_image" widgets. Unlike
 * ImageHotzoneViewModel, it keeps the base highlight animation enabled.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class RemoteImageHotzoneViewModel : HotzoneViewModel {
        public RemoteImageHotzoneViewModel(RectangleF hotzoneRect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(hotzoneRect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) =>
        Initialize();

		protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() => Observable.Return(new ImageWidgetSignal(Widget));
	}
}

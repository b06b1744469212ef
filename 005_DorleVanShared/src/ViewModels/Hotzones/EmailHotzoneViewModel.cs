/*
 * Turns an email widget into a signal that carries a mailto address built from the widget's
 * content.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class EmailHotzoneViewModel : HotzoneViewModel {
        public EmailHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) =>
        Initialize();

		protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
		{
			var mail = Widget.Content;
			if (!mail.StartsWith("mailto:"))
			{
				mail = $"mailto:{mail}";
			}

			return Observable.Return(new EmailWidgetSignal(Widget, mail));
		}
    }
}

/*
 * Hotzone that turns the widget's content into a mailto URI and emits it in one EmailWidgetSignal.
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
    public sealed class EmailHotzoneViewModel : HotzoneViewModel
    {
        public EmailHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null)
            : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            var receiver = Widget.Content;
            // The content is prefixed only when it lacks the exact lower-case "mailto:" scheme, so
            // an already prefixed value is not doubled.
            if (!receiver.StartsWith("mailto:"))
            {
                receiver = "mailto:" + receiver;
            }
            return Observable.Return(new EmailWidgetSignal(Widget, receiver));
        }
    }
}

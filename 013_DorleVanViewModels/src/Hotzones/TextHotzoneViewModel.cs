/*
 * Hotzone for text widgets. A tap looks up the cover of the widget's edition and sends the text
 * signal together with that cover's language. Animation is switched off for this hotzone type.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;

using Splat;

#endregion

namespace DorleVan.ViewModels.Hotzones
{
    public sealed class TextHotzoneViewModel : HotzoneViewModel
    {
        private readonly ICoversRepository _coversRepository;

        public TextHotzoneViewModel(
            RectangleF rect, int pagesIndex, Widget widget, string iconType, 
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null, 
            ICoversRepository coversRepository = null) :
            base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            // FirstAsync takes only the first cover value, so exactly one signal is emitted even
            // if GetCover keeps producing values. If GetCover completes without a value,
            // FirstAsync ends with an InvalidOperationException instead.
            return _coversRepository.GetCover(Widget.EditionId).FirstAsync()
                .Select(x => x.Language)
                .Select(x => new TextWidgetSignal(Widget, x));
        }

        protected override bool ShouldAnimate()
        {
            // Always false, so text hotzones skip the animation step that other hotzones may use.
            return false;
        }
    }
}

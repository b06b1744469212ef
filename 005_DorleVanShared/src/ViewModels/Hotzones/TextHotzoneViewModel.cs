/*
 * Builds a text signal that pairs the widget with the language of its edition's cover, looked up
 * through the covers repository.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.ViewModels;
using Splat;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class TextHotzoneViewModel : HotzoneViewModel {
        private readonly ICoversRepository _coversRepository;

        public TextHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null, ICoversRepository coversRepository = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) {
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            Initialize();
        }

        /// <summary>
        /// Takes only the first cover the repository emits, so the command completes after one
        /// signal even if the cover stream keeps emitting. An error from the repository becomes an
        /// error signal in the base class.
        /// </summary>
        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() => _coversRepository.GetCover(Widget.EditionId).FirstAsync()
            .Select(x => x.Language)
            .Select(x => new TextWidgetSignal(Widget, x));

		/// <summary>
		/// Text hotzones never emit highlight animations.
		/// </summary>
		protected override bool ShouldAnimate() => false;
	}
}

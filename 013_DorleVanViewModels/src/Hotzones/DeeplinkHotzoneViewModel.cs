/*
 * Hotzone that resolves a deep link when its command runs. It fetches the cover for the edition
 * named in the widget's shared data. It then requests that edition's authorization from the
 * cover's authorize URL. Each result becomes a DeeplinkWidgetSignal that combines the widget, the
 * cover, a zero-based page index and the authorization. Both repositories come from the
 * constructor or, when null, from the Splat locator.
 */
using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Signals;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Contracts.ViewModels;

namespace DorleVan.ViewModels.Hotzones
{
    public sealed class DeeplinkHotzoneViewModel : HotzoneViewModel
    {
        private readonly ICoversRepository _coversRepository;
        private readonly IEditionsRepository _editionsRepository;

        public DeeplinkHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null, ICoversRepository coversRepository = null,
            IEditionsRepository editionsRepository = null)
            : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            // A null argument is resolved from Splat's Locator.Current; a non-null one is used as
            // given.
            _coversRepository = coversRepository ?? Locator.Current.GetService<ICoversRepository>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();

            // Called only after both repositories are assigned.
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            var issueId = Widget.DataHolder.SharedWidgetData.EditionId;
            // PageNumber is one-based here: a stored page 3 becomes index 2.
            var pageIndex = Widget.DataHolder.SharedWidgetData.PageNumber - 1;

            // FirstAsync keeps only the first cover emission, so authorization is requested once
            // per execution. If the cover sequence completes empty, FirstAsync errors and the base
            // Catch turns that into an error signal.
            return _coversRepository
                .FetchCoverIfNotAvailable(issueId)
                .FirstAsync()
                .SelectMany(cover =>
                    _editionsRepository.GetEditionAuthorization(cover.EditionAuthorizeUrl)
                        .Select(x => new DeeplinkWidgetSignal(Widget, cover, pageIndex, x)));
        }
    }
}

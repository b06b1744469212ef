/*
 * Turns a page-link widget into a signal holding the index of the target page, looked up through
 * the pages repository using the page id parsed from the widget content.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.ViewModels;
using Splat;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed class PageLinkHotzoneViewModel : HotzoneViewModel {
        private readonly IPagesRepository _pagesRepository;

        public PageLinkHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null, IPagesRepository pagesRepository = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) {
            _pagesRepository = pagesRepository ?? Locator.Current.GetService<IPagesRepository>();
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() {
            // When the repository fails, the command emits nothing, not an error signal, so the
            // tap has no visible result.
            return _pagesRepository.GetPage(TryParseLong(Widget.Content)).Select((Page page) => new PageLinkWidgetSignal(Widget, page.Index))
                .Catch(Observable.Empty<ReaderWidgetSignal>());
        }

        /// <summary>
        /// Returns -1 for unparseable content, for example "12" gives 12 and "abc" gives -1. That
        /// -1 is then requested from the repository.
        /// </summary>
        private long TryParseLong(string content) {
            try {
                return long.Parse(content);
            } catch (Exception) {
            }

            return -1L;
        }
    }
}

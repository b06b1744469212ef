/*
 * Hotzone that links to another page of the edition. The widget's Content is read as a numeric
 * page id, the page repository looks that page up, and the signal carries the page's Index. A bad
 * id or a failed lookup ends quietly with no signal and no error.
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
    public sealed class PageLinkHotzoneViewModel : HotzoneViewModel
    {
        private readonly IPagesRepository _pagesRepository;

        public PageLinkHotzoneViewModel(
            RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null,
            IPagesRepository pagesRepository = null) :
            base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            _pagesRepository = pagesRepository ?? Locator.Current.GetService<IPagesRepository>();
            Initialize();
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            // Content that cannot be parsed becomes -1 before the lookup. Any error from the
            // lookup is replaced by an empty sequence, so a tap on a broken link does nothing.
            return _pagesRepository.GetPage(TryParseLong(Widget.Content))
                .Select(page => new PageLinkWidgetSignal(Widget, page.Index))
                .Catch(Observable.Empty<ReaderWidgetSignal>());
        }

        private long TryParseLong(string content)
        {
            try
            {
                return long.Parse(content);
            }
            catch (Exception)
            {
                // nothing can be done here
            }
            // Reached on any parse failure, such as "12a", null, or a value past long.MaxValue
            // like "99999999999999999999".
            return -1;
        }
    }
}

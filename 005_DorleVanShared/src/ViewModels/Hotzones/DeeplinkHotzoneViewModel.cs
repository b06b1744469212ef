/*
 * Builds the signal for a hotzone that links into another edition. It reads the target edition id
 * and page from the widget's shared data and makes sure that edition's cover is fetched. It then
 * requests authorization from the cover's authorize URL and wraps the widget, cover, zero-based
 * page and authorization result in a DeeplinkWidgetSignal.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using Splat;

namespace DorleVan.Shared.ViewModels.Hotzones;

public sealed class DeeplinkHotzoneViewModel : HotzoneViewModel
{
    private readonly ICoversRepository _coversRepository;
    private readonly IEditionsRepository _editionsRepository;

    public DeeplinkHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null,
        ICoversRepository coversRepository = null, IEditionsRepository editionsRepository = null)
        : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
    {
        _coversRepository = coversRepository ?? Splat.Locator.Current.GetService<ICoversRepository>();
        _editionsRepository = editionsRepository ?? Splat.Locator.Current.GetService<IEditionsRepository>();
        Initialize();
    }

    protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
    {
        var editionId = Widget.DataHolder.SharedWidgetData.EditionId;
        // PageNumber in the widget data is one-based, so page 3 becomes index 2.
        var pageIndex = Widget.DataHolder.SharedWidgetData.PageNumber - 1;
        // FirstAsync keeps only the first cover emitted, so the authorization request runs once
        // for each signal.
        return _coversRepository.FetchCoverIfNotAvailable(editionId).FirstAsync()
            .SelectMany(cover => _editionsRepository.GetEditionAuthorization(cover.EditionAuthorizeUrl)
                .Select(x => new DeeplinkWidgetSignal(Widget, cover, pageIndex, x)));
    }
}

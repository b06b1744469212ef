/*
 * Observable lookup of widget controls for any number of pages, emitted as a list of lists.
 */
using System;
using System.Collections.Generic;

using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Contracts.Repositories
{
    public interface IWidgetControlsRepository
    {
        IObservable<IList<List<WidgetControl>>> GetWidgetControls(params IPage[] pages);
    }
}

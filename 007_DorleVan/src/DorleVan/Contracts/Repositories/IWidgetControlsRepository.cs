using System;
using System.Collections.Generic;

using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Contracts.Repositories
{
    public interface IWidgetControlsRepository
    {
        /// <summary>
        /// The outer list holds one inner list of widget controls for each page passed in.
        /// </summary>
        IObservable<IList<List<WidgetControl>>> GetWidgetControls(params IPage[] pages);
    }
}

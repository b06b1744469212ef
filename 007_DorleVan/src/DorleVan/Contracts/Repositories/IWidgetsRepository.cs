/*
 * Declares the contract for looking up widgets by type, by page or by id.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Contracts.Repositories
{
    public interface IWidgetsRepository
    {
        /// <summary>
        /// When editionId is omitted it defaults to -1.
        /// </summary>
        IObservable<IList<Widget>> GetWidgets(string widgetType, long editionId = -1);

        IObservable<IList<Widget>> GetWidgetsOfPage(Page page);

        IObservable<Widget> GetWidget(long widgetId);
    }
}

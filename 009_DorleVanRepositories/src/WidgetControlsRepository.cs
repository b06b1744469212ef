/*
 * Fetches the widgets on the given pages and, for each list of widgets, gathers the copied
 * controls stored for those widgets. Controls are queried from the realm that the provider
 * delegate returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using Splat;

namespace DorleVan.Repositories
{
    public class WidgetControlsRepository : IWidgetControlsRepository
    {
        private readonly RealmProvider _realmProvider;
        private readonly IWidgetsRepository _widgetsRepository;

        public WidgetControlsRepository(RealmProvider realmProvider, IWidgetsRepository widgetsRepository = null)
        {
            _realmProvider = realmProvider;
            // With no repository passed in, the one registered with the Splat locator is used.
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
        }

        public IObservable<IList<List<WidgetControl>>> GetWidgetControls(params IPage[] pages)
        {
            // Rx ToList emits a single list of results, only once the widget source completes.
            return _widgetsRepository.GetWidgets(pages).SelectMany(widgetLists => widgetLists)
                .Select(GetWidgetControls).ToList();
        }

        private List<WidgetControl> GetWidgetControls(IList<Widget> widgets)
        {
            // Every matching control passes through CreateCopy before being returned.
            return widgets.SelectMany(GetWidgetControls).Select(x => x.CreateCopy()).ToList();
        }

        private List<WidgetControl> GetWidgetControls(Widget widget)
        {
            // A widget with no stored controls adds nothing.
            return _realmProvider().All<WidgetControl>().Where(x => x.WidgetId == widget.Id).ToList();
        }
    }
}

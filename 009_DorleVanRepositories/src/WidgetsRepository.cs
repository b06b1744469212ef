/*
 * Serves edition widgets from Realm as observable lists and single values, re-running each query
 * whenever the stored widget collection changes. A single shared change stream drives every query.
 * Each query emits once on subscription through StartWith and again on each change, and it returns
 * copies rather than Realm objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Repositories
{
    public sealed class WidgetsRepository : IWidgetsRepository, IDisposable
    {
        private readonly RealmProvider _realmProvider;
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// Shared by every query method. Publish with RefCount keeps one Realm subscription open
        /// while at least one query is subscribed.
        /// </summary>
        private readonly IObservable<Unit> _widgetUpdateSignals;

        public WidgetsRepository(RealmProvider realmProvider, IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _realmScheduler = realmScheduler;
            _disposables = new CompositeDisposable();
            _widgetUpdateSignals = GetWidgetUpdateSignals();
        }

        private IObservable<Unit> GetWidgetUpdateSignals()
        {
            return Observable.Defer(() =>
                             {
                                 // Skip(1) drops the collection's first emission, because each
                                 // query already starts with its own Unit.
                                 return _realmProvider().All<Widget>().AsObservable().Skip(1).ToSignal();
                             })
                             .SubscribeOn(_realmScheduler)
                             .Publish()
                             .RefCount();
        }

        public IObservable<IList<Widget>> GetWidgetsOfPage(Page page)
        {
            // The page id is read once here. The edition id is read from page on every signal.
            var pageId = page.Id;
            return _widgetUpdateSignals.StartWith(Unit.Default)
                                       .Select(_ => GetEdition(page.EditionId))
                                       .WhereNotNull()
                                       .Select(x => x.Pages.FirstOrDefault(y => y.Id == pageId))
                                       .WhereNotNull()
                                       .Select(x => x.Widgets.ToCopiedList());
        }

        private Edition GetEdition(long editionId)
        {
            return _realmProvider().All<Edition>().FirstOrDefault(x => x.Id == editionId);
        }

        public IObservable<IList<Widget>> GetWidgets(long editionId = -1, params string[] widgetTypes)
        {
            // If the edition is not found (for example the default -1 when no edition has that id)
            // or it has no widgets, an empty list is emitted. If no widget types are passed, every
            // widget is kept; otherwise only those whose Type is listed.
            return _widgetUpdateSignals.StartWith(Unit.Default)
                                       .Select(_ => GetEdition(editionId))
                                       .Select(x => x?.Widgets?.Where(y => !widgetTypes.Any() || widgetTypes.Contains(y.Type)).ToCopiedList() ?? new List<Widget>());
        }

        public IObservable<Widget> GetWidget(long widgetId)
        {
            return _widgetUpdateSignals.StartWith(Unit.Default)
                                       .Select(_ => _realmProvider().All<Widget>().FirstOrDefault(x => x.Id == widgetId))
                                       .WhereNotNull()
                                       .Select(x => x.CreateCopy());
        }

        public IObservable<Widget> GetFirstWidget(long pageId, string widgetType)
        {
            return _widgetUpdateSignals.StartWith(Unit.Default)
                                       .Select(_ =>
                                        {
                                            // Picks the widget of the given type with the lowest
                                            // PagePosition on the page. Unlike GetWidget, null is
                                            // emitted when there is none.
                                            return _realmProvider().All<Widget>()
                                                                   .OrderBy(x => x.PagePosition)
                                                                   .FirstOrDefault(x => x.PageId == pageId && x.Type == widgetType);
                                        })
                                       .Select(x => x?.CreateCopy());
        }

        public void Dispose()
        {
            // Disposes the composite the constructor created.
            _disposables.Dispose();
        }
    }
}

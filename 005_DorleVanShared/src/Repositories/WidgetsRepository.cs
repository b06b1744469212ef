/*
 * Serves widgets from the Realm database as observables that run their query again whenever the
 * Widget collection changes. One change stream is built in the constructor, subscribed on the
 * realm scheduler and shared with Publish and RefCount. Each query starts with an immediate
 * emission, then reruns on every change.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using Realms;
using ReactiveUI;

namespace DorleVan.Shared.Repositories;

public sealed class WidgetsRepository : IWidgetsRepository, IDisposable
{
	private readonly RealmProvider _realmProvider;

	private readonly IScheduler _realmScheduler;

	private readonly CompositeDisposable _disposables;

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
		return Observable.Defer(delegate
		{
			// Skip(1) drops the first emission of the collection, so only later changes become
			// signals. Each query supplies its own first run with StartWith.
			return _realmProvider().All<Widget>().AsObservable()
				.Skip(1)
				.ToSignal();
		}).SubscribeOn(_realmScheduler)
			.Publish()
			.RefCount();
	}

	/// <summary>
	/// Reloads the page's edition, then finds the page by id in its Pages. Emits nothing while
	/// either the edition or the page is missing.
	/// </summary>
	public IObservable<IList<Widget>> GetWidgetsOfPage(Page page)
	{
		// The ids are captured up front so the selectors do not read the page object on another
		// thread.
		long pageId = page.Id;
		long editionId = page.EditionId;
		return _widgetUpdateSignals.StartWith(Unit.Default).Select((Unit _) => GetEdition(editionId))
			.WhereNotNull()
			.Select((Edition x) => x.Pages.FirstOrDefault((Page y) => y.Id == pageId))
			.WhereNotNull()
			.Select((Page x) => x.Widgets.ToCopiedList());
	}

	private Edition? GetEdition(long editionId)
	{
		return _realmProvider().All<Edition>().FirstOrDefault((Edition x) => x.Id == editionId);
	}

	public IObservable<IList<Widget>> GetWidgets(long editionId = -1L, params string[] widgetTypes)
	{
		// If no edition has this id, an empty list is emitted instead of nothing. An empty
		// widgetTypes keeps widgets of every type. With types ["map"], only widgets whose Type is
		// "map" are kept.
		return _widgetUpdateSignals.StartWith(Unit.Default).Select((Unit _) => GetEdition(editionId))
			.Select((Edition? x) => x?.Widgets?.Where((Widget y) => !widgetTypes.Any() || Enumerable.Contains(widgetTypes, y.Type))
				.ToCopiedList() ?? new List<Widget>());
	}

	public IObservable<Widget> GetWidget(long widgetId)
	{
		// Emits nothing while no widget has this id.
		return _widgetUpdateSignals.StartWith(Unit.Default).Select((Unit _) => _realmProvider().All<Widget>().FirstOrDefault((Widget x) => x.Id == widgetId))
			.WhereNotNull()
			.Select((Widget x) => x.CreateCopy());
	}

	public IObservable<Widget?> GetFirstWidget(long pageId, string widgetType)
	{
		// Picks the widget of this type that has the lowest PagePosition on the page. When there
		// is none it emits null, unlike GetWidget.
		return _widgetUpdateSignals.StartWith(Unit.Default).Select((Unit _) => _realmProvider().All<Widget>().OrderBy((Widget x) => x.PagePosition)
				.FirstOrDefault((Widget x) => x.PageId == pageId && x.Type == widgetType))
			.Select((Widget? x) => x?.CreateCopy());
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}
}

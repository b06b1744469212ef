/*
 * Downloads contents containers from an endpoint service, upserts them into Realm, and serves live
 * views of the stored items for each edition token. Writes and realm queries run on the injected
 * realm scheduler, so each Realm instance is used on the thread it was opened on.
 */
using Flurl;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Services.TORDENIA;

namespace DorleVan.Shared.Repositories;

public sealed class ContentsRepository : ReactiveObject, IContentsRepository, IDisposable
{
	private readonly RealmProvider _realmProvider;
	private readonly IPMXEndpointsService _tordeniaEndpointsService;
	private readonly IScheduler _realmScheduler;
	private readonly CompositeDisposable _disposables;

	public ContentsRepository(RealmProvider realmProvider, IPMXEndpointsService tordeniaEndpointsService, IScheduler realmScheduler)
	{
		_realmProvider = realmProvider;
		_tordeniaEndpointsService = tordeniaEndpointsService;
		_realmScheduler = realmScheduler;
		_disposables = new CompositeDisposable();

	}

	public IObservable<Unit> FetchContentItems(Cover cover)
	{
		return FetchContentItems(cover.ContentsUrl);
	}

	public IObservable<Unit> FetchContentItems(string contentsUrl)
	{
		// ObserveOn moves persistence onto the realm scheduler before the write happens.
		return _tordeniaEndpointsService.Get<ContentsContainer>(contentsUrl, true)
			.ObserveOn(_realmScheduler)
			.Select(PersistContentsContainer);
	}

	private Unit PersistContentsContainer(ContentsContainer contentsContainer)
	{
		Realm realm = _realmProvider.Invoke();
		using var transaction = realm.BeginWrite();
		// update: true replaces a stored container that has the same primary key instead of
		// throwing on a duplicate. Refresh then makes the write visible to this realm's queries at
		// once.
		realm.Add(contentsContainer, update: true);
		transaction.Commit();
		realm.Refresh();
		return default;
	}

	public IObservable<IList<ContentItem>> GetContentItems(string editionToken)
	{
		return Observable
			.Defer(() => _realmProvider.Invoke()
				.All<ContentItem>()
				.Where(x => x.EditionToken == editionToken)
				.OrderBy(x => x.Position)
				.AsObservable()
				.Select(x => x.ToCopiedList()
				))
			.SubscribeOn(_realmScheduler);
	}

	public IObservable<ContentsContainer> GetContentsContainer(string editionToken)
	{
		// Emits null whenever no stored container matches the token; otherwise emits the
		// CreateCopy result of the first match. The result is re-evaluated on every change to any
		// container.
		return Observable
			.Defer(() => _realmProvider.Invoke().All<ContentsContainer>().AsObservable().Select(x => x.FirstOrDefault(y => y.EditionToken == editionToken)?.CreateCopy()))
			.SubscribeOn(_realmScheduler);
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}
}

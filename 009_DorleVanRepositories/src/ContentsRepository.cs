/*
 * Downloads an edition's contents container, upserts it into Realm, and exposes the stored content
 * items and containers as observables. Downloads are observed on the realm scheduler before they
 * are persisted. Reads are deferred and subscribed on the same scheduler, so every Realm access
 * runs there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.Utility;
using ReactiveUI;
using Realms;
using static Genesis.Logging.LoggerExtensions;

namespace DorleVan.Repositories
{
	public sealed class ContentsRepository : ReactiveObject, IContentsRepository, IDisposable
	{
		private readonly RealmProvider _realmProvider;
		private readonly IPMXEndpointsService _tordeniaEndpointsService;

		/// <summary>
		/// Every Realm instance in this class is obtained and used on this scheduler.
		/// </summary>
		private readonly IScheduler _realmScheduler;

		private readonly CompositeDisposable _disposables;

		public ContentsRepository
		(RealmProvider realmProvider, IPMXEndpointsService tordeniaEndpointsService, IScheduler realmScheduler)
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
			// Nothing is fetched until subscription, and each subscription requests the URL again.
			return _tordeniaEndpointsService.Get<ContentsContainer>(contentsUrl, true).ObserveOn(_realmScheduler)
				.Select(PersistContentsContainer);
		}

		private Unit PersistContentsContainer(ContentsContainer contentsContainer)
		{
			var realm = _realmProvider.Invoke();
			using (var transaction = realm.BeginWrite())
			{
				// Passing true makes Add an upsert: an object with an existing primary key is
				// overwritten rather than rejected.
				realm.Add(contentsContainer, true);
				transaction.Commit();
				realm.Refresh();
				return Unit.Default;
			}
		}

		public IObservable<IList<ContentItem>> GetContentItems(string editionToken)
		{
			// Defer delays creating the realm and the query until subscription, and SubscribeOn
			// runs that on _realmScheduler. Each Realm change then emits a new list sorted by
			// Position.
			return Observable.Defer(() =>
				_realmProvider.Invoke().All<ContentItem>()
					.Where(x => x.EditionToken == editionToken)
					.OrderBy(x => x.Position)
					.AsObservable()
					.Select(x => x.ToCopiedList())).SubscribeOn(_realmScheduler);
		}

		public IObservable<ContentsContainer> GetContentsContainer(string editionToken)
		{
			return Observable.Defer(() =>
				_realmProvider.Invoke().All<ContentsContainer>()
					.AsObservable()
					.Select(x => x.FirstOrDefault(y => y.EditionToken == editionToken)?.CreateCopy())).SubscribeOn(_realmScheduler);
		}

		public void Dispose()
		{
			_disposables.Dispose();
		}
	}
}

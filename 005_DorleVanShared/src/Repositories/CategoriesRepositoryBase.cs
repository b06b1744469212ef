/*
 * Base class for repositories that expose a position-ordered, profile-filtered list of Realm
 * categories and build tree nodes from it. Subclasses must call InitCurrentCategoriesProperty from
 * their constructor; until then CurrentCategories stays null and GetCurrentCategories emits
 * nothing. GetCurrentRootNode and ContainsCategory both build on that list. When the list is
 * empty, they fall back to a placeholder root supplied by the subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Categories.Topics;
using DorleVan.Shared.Models.Products;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using Realms.Schema;
using Splat;
using TreeMenuView.Shared.Extensions;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories;

public abstract class CategoriesRepositoryBase<T> : ReactiveObject, ICategoriesRepository<T> where T : RealmObject, ICategory<T>
{
	private readonly CompositeDisposable _disposables = new CompositeDisposable();
	private readonly Func<long> _buildProfileId;
	protected readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
	protected readonly IProductsRepository _productsRepository;
	protected readonly IScheduler _realmScheduler;
	protected readonly RealmProvider _realmProvider;

	[ObservableAsProperty] private IList<T> CurrentCategories { get; }

	protected abstract TreeNode<T, long> GetFakeRootCategoryNode(long profileId);

	public CategoriesRepositoryBase(RealmProvider realmProvider, Func<long> buildProfileId, IPMXEndpointsRepository tordeniaEndpointsRepository, IProductsRepository productsRepository, IScheduler realmScheduler)
	{
		_buildProfileId = buildProfileId;
		_tordeniaEndpointsRepository = tordeniaEndpointsRepository;
		_realmProvider = realmProvider;
		_productsRepository = productsRepository;
		_realmScheduler = realmScheduler;
	}

	protected void InitCurrentCategoriesProperty()
	{
		ObserveCurrentCategoriesChanges()
			.ToPropertyEx(this, x => x.CurrentCategories)
			.DisposeWith(_disposables);
	}

	protected virtual IObservable<List<T>> ObserveCurrentCategoriesChanges()
	{
		// Defer and SubscribeOn make the realm instance get opened on the realm scheduler, and the
		// product stream is moved onto the same scheduler. This way the combine lambda reads realm
		// objects on the thread that owns them, since Realm instances are thread-confined.
		return Observable.Defer(() => _realmProvider
				.Invoke().All<T>()
				.AsObservable()
				.CombineLatest(_productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
					(categories, product) => categories.OrderBy(x => x.Position).Where(x => product == null || x.ProfileId == product.ProfileId).ToCopiedList()))
			.SubscribeOn(_realmScheduler);
	}

	public IObservable<TreeNode<T, long>> GetCurrentRootNode(long rootCategoryId = 0)
	{
		return GetCurrentCategories().WhereNotNull().Select(x =>
		{
			if (!x.Any())
			{
				// With no stored categories, waits for the first true initialization signal and
				// the first current product. It then builds a placeholder root from the product's
				// profile id, or from _buildProfileId() if there is no product.
				return _tordeniaEndpointsRepository.IsInitializedSignals.WhereIsTrue().FirstAsync().SelectMany(_ => 
					_productsRepository.GetCurrentProductNullable().FirstAsync()
						.Select(p => GetFakeRootCategoryNode(p?.ProfileId ?? _buildProfileId())));
			}
			
			// Defer turns an exception thrown by ToRootTreeNode into an OnError for
			// CatchAndLogException. Switch drops a still-waiting placeholder branch as soon as a
			// newer category list arrives.
			return Observable
				.Defer(() => Observable.Return(x.ToRootTreeNode(rootCategoryId)))
				.CatchAndLogException();
		}).Switch();
	}

	public IObservable<IList<T>> GetCurrentCategories()
	{
		return this.WhenAnyValue(x => x.CurrentCategories).WhereNotNull().DistinctUntilChangedLists();
	}

	public IObservable<bool> ContainsCategory(long categoryId, long inRootCategoryId = 0)
	{
		return GetCurrentRootNode(inRootCategoryId).Select(x => x.Id == categoryId || x.HasChild(categoryId));
	}

	//remove old categories
	public void RemoveOldCategories(long profileId, IEnumerable<T> newCategories)
	{
		Realm realm = _realmProvider.Invoke();
		// Categories with profile id 0 are included, so they are removed too when they are absent
		// from newCategories. No transaction is opened here, so the caller must already be inside
		// a realm write transaction.
		var oldCategories = realm.All<T>().Where(x => x.ProfileId == 0 || x.ProfileId == profileId).ToList();
		var difference = oldCategories.Except(newCategories);

		realm.RemoveRange(difference);
	}

	public void Dispose()
	{
		_disposables.Dispose();
	}
}

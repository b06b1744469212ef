/*
 * Keeps two observable states in step with the Realm database: the full list of categories, and a
 * "current category" node in a category tree. The constructor subscribes on the realm scheduler to
 * Realm change notifications and pushes each category list into a behavior subject. Copies of
 * those categories are rebuilt into root tree nodes, and the first root drives the current node.
 * When the tree is rebuilt, a selected non-root node is looked up again by id, so the selection
 * survives the update. Every write to the current node is scheduled on the realm scheduler.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Models.Categories;
using Realms;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TreeMenuView.Shared.Extensions;
using TreeMenuView.Shared.Models;

namespace DorleVan.Repositories
{
	public sealed class CategoriesRepository : ICategoriesRepository
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		private readonly RealmProvider _realmProvider;
		private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
		/// <summary>
		/// Nullable in the signature, but the constructor falls back to the service locator's realm
		/// scheduler when none is passed.
		/// </summary>
		private readonly IScheduler? _realmScheduler;

		private readonly ISubject<IList<Category>> _categoriesSubject;
		private readonly BehaviorSubject<TreeNode<Category, long>> _currentCategoryNodeSubject;

		public CategoriesRepository(RealmProvider realmProvider, IPMXEndpointsRepository? tordeniaEndpointsRepository, IScheduler? realmScheduler = null)
		{
			_realmProvider = realmProvider;
			_tordeniaEndpointsRepository = tordeniaEndpointsRepository ?? Locator.Current.GetService<IPMXEndpointsRepository>()!;
			_realmScheduler = realmScheduler ?? Locator.Current.GetService<ISchedulerService>().RealmScheduler;

			// Seeded with an empty list so subscribers receive a value at once, since a
			// BehaviorSubject replays its latest value.
			_categoriesSubject = new BehaviorSubject<IList<Category>>(new List<Category>());
			// Seeded with null until the first tree arrives; public readers see this subject only
			// through WhereNotNull.
			_currentCategoryNodeSubject = new BehaviorSubject<TreeNode<Category, long>>(null!);

			InitCategoriesSubject();
			InitCurrentCategory();
		}

		private void InitCategoriesSubject()
		{
			_realmScheduler.Schedule(() =>
			{
				// Realm calls this back on each change to the Category collection, and the live
				// results are copied into a List before they are published.
				_realmProvider.Invoke().All<Category>().SubscribeForNotifications((categories, _, __) => _categoriesSubject.OnNext(categories.ToList()));
				_realmProvider.Invoke().Refresh();
			});
		}

		private void InitCurrentCategory()
		{
			// Only the first root of each rebuilt root list becomes the candidate current node.
			GetCategoryRootNodes().
				Select(x => x.First()).
				SubscribeSafe(UpdateCurrentCategoryNode).
				DisposeWith(_disposables);
		}

		private IObservable<IList<TreeNode<Category, long>>> GetCategoryRootNodes()
		{
			return GetCategories().Select(x => x.ToRootTreeNodes());
		}

		private IObservable<IList<Category>> GetCategories()
		{
			return _categoriesSubject
				.ObserveOn(_realmScheduler)
				.WhereHasItems()
				.Select(x => x
					.Select(c => c.CreateCopy())
					.ToList())
				.DistinctUntilChangedLists();
		}

		private void UpdateCurrentCategoryNode(TreeNode<Category, long> node)
		{
			var oldNode = _currentCategoryNodeSubject.Value;

			// With no selection yet, or a root selected, the new root simply replaces it.
			if (oldNode == null || oldNode.IsRoot) {
				SetCurrentCategoryNode(node);
			} else {
				try {
					// For example, if node 7 was selected, node 7 is looked up under the new root;
					// if the lookup throws, the selection falls back to that root.
					SetCurrentCategoryNode(node.FindChildNodeWithId(oldNode.Id));
				} catch (Exception) {
					SetCurrentCategoryNode(node);
				}
			}
		}

		public IDisposable SetCurrentCategoryNode(TreeNode<Category, long> node)
		{
			return _realmScheduler.Schedule(() => _currentCategoryNodeSubject.OnNext(node));
		}

		public IDisposable SetCurrentCategory(long categoryId)
		{
			// FirstAsync reads the current node once, so the returned subscription acts a single
			// time, and nothing happens when that id is already selected.
			return GetCurrentCategoryNode().
				FirstAsync().
				Where(x => x.Id != categoryId).
				Select(x => x.FindNodeWithId(categoryId)).
				CatchAndLogException().
				SubscribeSafe(x => SetCurrentCategoryNode(x));
		}

		public void OnCategoriesUpdated()
		{
			if (!HasCategories() && _tordeniaEndpointsRepository.IsInitialized) {
				// Used when Realm holds no categories: a standalone node built from the endpoints'
				// Covers becomes the current node.
				SetCurrentCategoryNode(new TreeNode<Category, long>(new Category(int.MinValue, -1, null!, 0, false, _tordeniaEndpointsRepository.Covers!, null!)));
			}
		}

		public void DeleteAllCategories()
		{
			var realm = _realmProvider.Invoke();
			// The removal must run inside a Realm write transaction.
			realm.Write(() => realm.RemoveAll<Category>());
		}

		private bool HasCategories()
		{
			return _realmProvider.Invoke().All<Category>().Any();
		}

		#region Public API

		public IObservable<TreeNode<Category, long>> GetCurrentCategoryNode()
		{
			return _currentCategoryNodeSubject.WhereNotNull();
		}

		public IObservable<Category> GetCurrentCategory()
		{
			return GetCurrentCategoryNode().Select(x => x.Data);
		}

		public IObservable<IList<Category>> GetCategories(IEnumerable<long> categoryIds)
		{
			// Unlike the private overload, this overload neither copies nor drops empty lists, so
			// it can emit an empty result.
			return _categoriesSubject.
				ObserveOn(_realmScheduler).
				Select(x => x.Where(y => categoryIds.Any(z => z == y.Id)).ToList());
		}

		#endregion Public API

		#region IDisposable Support

		public void Dispose()
		{
			// Only the current-node subscription is held here.
			_disposables.Dispose();
		}

		#endregion IDisposable Support
	}
}

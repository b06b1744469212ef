/*
 * Keeps two reactive "current node" selections over cover categories stored in Realm: one over all
 * cover categories and one over the categories of user-cover pages. Realm queries are combined
 * with the current product, and for user covers also the content language, to feed two
 * observable-as-properties. Each property produces a root tree node, and UpdateCurrentNode pushes
 * that node, or the previously selected node found again in the new tree, into a BehaviorSubject.
 * Property pipelines subscribe on `_realmScheduler`, and node pushes are scheduled there too.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Realms;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive;
using Genesis.Logging;
using TreeMenuView.Shared.Models;
using Genesis.Observables;

using DorleVan.Models.Covers;
using DorleVan.Models.Categories;
using DorleVan.Models.Products;
using DorleVan.Contracts.Repositories;
using DorleVan.Models;
using TreeMenuView.Shared.Extensions;
using Newtonsoft.Json.Linq;

namespace DorleVan.Repositories
{

	public sealed class CoverCategoriesRepository : ReactiveObject, ICoverCategoriesRepository
    {

		readonly CompositeDisposable _disposables;
		readonly RealmProvider _realmProvider;
		readonly Func<long> _buildProfileId;
        readonly Func<IUserSettingsRepository> _userSettingsProvider;
        readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
		readonly IProductsRepository _productsRepository;
		readonly IScheduler _realmScheduler;
		/// <summary>
		/// Both subjects start as null; the public getters filter null out, so subscribers see
		/// nothing until a first root node arrives or a node is set explicitly.
		/// </summary>
		readonly BehaviorSubject<TreeNode<CoverCategory, long>> _currentCategoryNodeSubject, _currentUserCoversCategoryNodeSubject;

		public CoverCategoriesRepository(
			RealmProvider realmProvider,
			Func<long> buildProfileId,
            Func<IUserSettingsRepository> userSettingsProvider,
            IPMXEndpointsRepository tordeniaEndpointsRepository,
			IProductsRepository productsRepository,
			IScheduler realmScheduler
		)
		{
			_disposables=new CompositeDisposable();
			_userSettingsProvider=userSettingsProvider;
			_realmProvider=realmProvider;
			_buildProfileId=buildProfileId;
            _tordeniaEndpointsRepository=tordeniaEndpointsRepository;
			_productsRepository=productsRepository;
			_realmScheduler=realmScheduler;
			_currentCategoryNodeSubject=new BehaviorSubject<TreeNode<CoverCategory,long>>(null);
			_currentUserCoversCategoryNodeSubject=new BehaviorSubject<TreeNode<CoverCategory,long>>(null);
			// The properties are set up before the node subscriptions because the node streams
			// watch these properties through WhenAnyValue.
			InitCurrentCategoriesProperty();
			InitCurrentUserCoverCategoriesProperty();
			InitCurrentCategory();
			InitCurrentUserCoversCategory();
		}

		[ObservableAsProperty]
		IList<CoverCategory>? CurrentCategories{get;}

		[ObservableAsProperty]
		IList<CoverCategory>? CurrentUserCoverCategories{get;}

		/// <summary>
		/// Defer opens the Realm query at subscription time, on `_realmScheduler`. StartWith(null)
		/// lets categories flow before any product exists: with no product every category is kept,
		/// and with a product of ProfileId 5 only ProfileId 5 categories remain, ordered by Weight
		/// in both cases.
		/// </summary>
		void InitCurrentCategoriesProperty()
		=>Observable
		  .Defer(()=>Observable.CombineLatest(
			  _realmProvider().All<CoverCategory>().AsObservable(),
			  _productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
			  (categories,product)=>categories
				.OrderBy(x=>x.Weight)
				.Where(x=>product==null||x.ProfileId==product.ProfileId)
				.ToCopiedList()
		  ))
		  .SubscribeOn(_realmScheduler)
		  .ToPropertyEx(this,x=>x.CurrentCategories)
		  .DisposeWith(_disposables);

		/// <summary>
		/// Takes the first page whose Id contains "_{language}_", so language "de" matches an Id
		/// containing "_de_". If no page matches, an empty list is produced instead of null, so
		/// downstream WhereNotNull still passes it on.
		/// </summary>
		void InitCurrentUserCoverCategoriesProperty()
		=>Observable
          .Defer(()=>Observable.CombineLatest(
              _userSettingsProvider().GetContentLanguage(),
              _productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
              GetUserCoversPagesQueryable().AsObservable(),
              (language,product,pages)=>pages
                .FirstOrDefault(x=>(product==null||x.ProfileId==product.ProfileId)&&x.Id.Contains($"_{language}_"))
                ?.Categories
                .OrderBy(c=>c.Weight)
                .ToCopiedList()
                ??new List<CoverCategory>()
          ))
          .SubscribeOn(_realmScheduler)
          .ToPropertyEx(this,x=>x.CurrentUserCoverCategories)
          .DisposeWith(_disposables);

        /// <summary>
        /// Matches pages whose Id contains the text of the `MainViewTab.UserCovers` enum value.
        /// </summary>
        IQueryable<CoversPage> GetUserCoversPagesQueryable()
        {
            var tab=$"{MainViewTab.UserCovers}";
            return _realmProvider().All<CoversPage>().Where(x=>x.Id.Contains(tab));
        }

        void InitCurrentCategory()
		=>this
		  .GetCategoryRootNode()
		  .SubscribeSafe(x=>UpdateCurrentNode(x,_currentCategoryNodeSubject))
		  .DisposeWith(_disposables);

		/// <summary>
		/// A non-empty list yields its first root node at once. An empty list waits until the
		/// endpoints report initialized, reads the current product once, and builds a fake root
		/// from its ProfileId or, without a product, from `_buildProfileId`.
		/// </summary>
		IObservable<TreeNode<CoverCategory, long>> GetCategoryRootNode()
		=>this
		  .WhenAnyValue(x=>x.CurrentCategories)
		  .WhereNotNull()
		  .SelectMany(x=>x.Any()?
			  Observable.Return(x.ToRootTreeNodes().First()):
              _tordeniaEndpointsRepository
				.IsInitializedSignals
				.WhereIsTrue()
                .FirstAsync()
				.SelectMany(_=>_productsRepository
				  .GetCurrentProductNullable()
                  .FirstAsync()
				  .Select(b=>GetFakeRootCategoryNode(b?.ProfileId??_buildProfileId()))
				)
          );

        /// <summary>
        /// The fake root uses id `int.MinValue` and parent -1 and carries the endpoint Covers and
        /// UserCovers resources.
        /// </summary>
        TreeNode<CoverCategory, long> GetFakeRootCategoryNode(long profileId)
        =>new TreeNode<CoverCategory,long>
		  (
			  new CoverCategory
			  (
				  id:int.MinValue,
				  parentId:-1L,
				  profileId:profileId,
				  title:null,
				  weight:0,
				  isRoot:false,
				  resources:_tordeniaEndpointsRepository.Covers,
				  userResources:_tordeniaEndpointsRepository.UserCovers,
				  topic:null
			  )
		 );

        /// <summary>
        /// Keeps the user's selection across tree rebuilds: with no selection, or a root selected,
        /// the new root becomes current. Otherwise the old id is looked up in the new tree, and if
        /// that lookup throws, the new root is used instead.
        /// </summary>
        void UpdateCurrentNode(TreeNode<CoverCategory,long> node, BehaviorSubject<TreeNode<CoverCategory,long>> nodeSubject)
		{
			var a=nodeSubject.Value;
			if(a==null||a.IsRoot)
			{
				SetCurrentNode(node,nodeSubject);
				return;
			}
			try
			{
				SetCurrentNode(node.FindChildNodeWithId(a.Id),nodeSubject);
			}
			catch(Exception)
			{
				SetCurrentNode(node,nodeSubject);
			}
		}

		public IDisposable SetCurrentCategoryNode(TreeNode<CoverCategory,long> node)
		=>SetCurrentNode(node,_currentCategoryNodeSubject);

		/// <summary>
		/// The push runs on the Realm scheduler; the returned disposable cancels it if it has not
		/// run yet.
		/// </summary>
		IDisposable SetCurrentNode(TreeNode<CoverCategory,long> node, IObserver<TreeNode<CoverCategory,long>> nodeSubject)
		=>_realmScheduler.Schedule(()=>nodeSubject.OnNext(node));

		void InitCurrentUserCoversCategory()
		=>this
		  .GetUserCoversCategoryRootNode()
		  .SubscribeSafe(x=>UpdateCurrentNode(x,_currentUserCoversCategoryNodeSubject))
		  .DisposeWith(_disposables);

        /// <summary>
        /// Identical consecutive lists are skipped, and Switch drops a pending constructed-root
        /// wait as soon as a newer list arrives.
        /// </summary>
        IObservable<TreeNode<CoverCategory, long>> GetUserCoversCategoryRootNode()
        =>this
          .WhenAnyValue(x=>x.CurrentUserCoverCategories)
          .WhereNotNull()
          .DistinctUntilChangedLists()
          .Select(x=>x.Any()?
              TransformToRootTreeNode(x)
              :GetConstructedUserCoversCategoryRootNode()
          )
          .Switch();

        /// <summary>
        /// If the categories form no root nodes, this emits nothing.
        /// </summary>
        static IObservable<TreeNode<CoverCategory,long>> TransformToRootTreeNode(IEnumerable<CoverCategory> categories)
        =>Observable
          .Return(categories.ToRootTreeNodes())
          .WhereHasItems()
          .Select(x=>x.First());

        /// <summary>
        /// The first general category with ParentId -1 becomes the root for user covers; when there
        /// is none, the same fake-root fallback as for general categories applies.
        /// </summary>
        IObservable<TreeNode<CoverCategory, long>> GetConstructedUserCoversCategoryRootNode()
        =>this
          .WhenAnyValue(x=>x.CurrentCategories)
          .WhereNotNull()
          .Select(x=>x.FirstOrDefault(y=>y.ParentId==-1))
          .SelectMany(x=>x==null?
              _tordeniaEndpointsRepository.IsInitializedSignals
              .WhereIsTrue()
              .FirstAsync()
              .SelectMany(_=>_productsRepository
                .GetCurrentProductNullable()
				.FirstAsync()
                .Select(b=>GetFakeRootCategoryNode(b?.ProfileId??_buildProfileId()))
              )
              :Observable.Return(new TreeNode <CoverCategory,long>(x))
          );

        public IDisposable SetCurrentUserCoversCategoryNode(TreeNode<CoverCategory,long> node)
		=>SetCurrentNode(node,_currentUserCoversCategoryNodeSubject);

		/// <summary>
		/// Reads the current node once; if its id already equals categoryId nothing happens.
		/// Otherwise the node is searched from the current node, exceptions go through
		/// CatchAndLogException, and the result is made current.
		/// </summary>
		public IDisposable SetCurrentCategory(long categoryId)
		=>GetCurrentCategoryNode()
		  .FirstAsync()
		  .Where(x=>x.Id!=categoryId)
		  .Select(x=>x.FindNodeWithId(categoryId))
		  .CatchAndLogException()
		  .SubscribeSafe(x=>SetCurrentCategoryNode(x));

        /// <summary>
        /// removes all CoverCategories of the given profile that are not in the specified <paramref name="newCategories"/> enumerable.
        /// </summary>
        public void RemoveOldCategories(long profileId,IEnumerable<CoverCategory> newCategories)
		{
			var realm=_realmProvider();
			// Except relies on CoverCategory equality to decide which stored categories are still
			// present; Realm requires the removal to run inside a write transaction.
			var oldCategories=realm.All<CoverCategory>().Where(x=>x.ProfileId==profileId).ToList().Except(newCategories).ToList();
            realm.RemoveRange(oldCategories);
		}

		#region Public

		/// <summary>
		/// DistinctUntilChanged keeps re-pushes of the same node from re-emitting.
		/// </summary>
		public IObservable<TreeNode<CoverCategory,long>> GetCurrentCategoryNode()
		=>_currentCategoryNodeSubject.WhereNotNull().DistinctUntilChanged();

        public IObservable<TreeNode<CoverCategory,long>> GetCurrentUserCoversCategoryNode()
        =>_currentUserCoversCategoryNodeSubject.WhereNotNull().DistinctUntilChanged();

        /// <summary>
        /// The result keeps the Weight order of CurrentCategories; for ids {3, 7} it holds just
        /// those categories, in that order.
        /// </summary>
        public IObservable<IList<CoverCategory>> GetCategories(IEnumerable<long> categoryIds)
		=>this
		  .WhenAnyValue(x=>x.CurrentCategories)
		  .DistinctUntilChangedLists()
          .Select(x=>x.Where(y=>categoryIds.Any(z=>z==y.Id)).ToList());

        #endregion

        /// <summary>
        /// Ends the property pipelines and node subscriptions held in `_disposables`.
        /// </summary>
        public void Dispose()=>_disposables.Dispose();

	}

}

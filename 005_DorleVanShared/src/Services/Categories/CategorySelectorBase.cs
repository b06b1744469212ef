/*
 * Tracks the selected node of a category tree and exposes it as an observable. The node lives in a
 * BehaviorSubject that starts as null. It is fed by the repository's root-node stream, by
 * tab-selection messages from the message bus and by direct calls, and every write goes through
 * SetCurrentCategoryNode, which pushes the node on the realm scheduler. Subclasses fix which tab
 * they answer to and may hook node changes. The subscriptions made in the constructor last until
 * Dispose.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.Utils;

using ReactiveUI;

using Splat;

using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Services.Categories
{
    public abstract class CategorySelectorBase<T> : ICategorySelector<T> where T : ICategory<T>
    {
        private readonly CompositeDisposable _disposables;
        private readonly ICategoriesRepository<T> _categoriesRepository;
        protected readonly IPromotionItemsRepository _promotionItemsRepository;
        private readonly IMessageBus _messageBus;
        private readonly IScheduler _realmScheduler;
        private readonly BehaviorSubject<TreeNode<T, long>?> _currentCategoryNodeSubject;

        protected abstract TabType TabType { get; }

        public CategorySelectorBase(
            long rootCategoryId, 
            ICategoriesRepository<T> categoriesRepository, 
            IPromotionItemsRepository? promotionItemsRepository = null, 
            IMessageBus? messageBus = null,
            IScheduler? realmScheduler = null)
        {
            _disposables = new CompositeDisposable();
            _categoriesRepository = categoriesRepository;
            _promotionItemsRepository = promotionItemsRepository ?? Locator.Current.GetService<IPromotionItemsRepository>();
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
            _realmScheduler = realmScheduler ?? Locator.Current.GetService<ISchedulerService>().RealmScheduler;
            // The subject is created before the two calls below, because both can end up writing
            // to it.
            _currentCategoryNodeSubject = new BehaviorSubject<TreeNode<T, long>?>(null);
            RegisterForMainViewTabSelection();
            InitCurrentCategory(rootCategoryId);
        }

        private void RegisterForMainViewTabSelection()
        {
            // ListenIncludeLatest replays the last signal, so the handler sends an Unknown signal
            // afterwards to stop a later subscriber from acting on the same request again. The
            // delay runs on the main thread, after the page rebuilds already queued there (new
            // translations rebuild every tab page), so a rebuilt page's selector still gets it.
            _messageBus.ListenIncludeLatest<SelectMainViewTabSignal>()
                .Where(x => x != null && x.SelectedTabType == TabType)
                .Delay(TimeSpan.FromMilliseconds(300), scheduler: Schedulers.MainScheduler)
                .Do(_ => _messageBus.SendMessage(new SelectMainViewTabSignal(TabType.Unknown, 0)))
                .SubscribeSafe(x => SetCurrentCategory(x.CategoryId))
                .DisposeWith(_disposables);
        }

        private void InitCurrentCategory(long rootCategoryId)
        {
            _categoriesRepository.GetCurrentRootNode(rootCategoryId)
                .SubscribeSafe(UpdateCurrentCategoryNode)
                .DisposeWith(_disposables);
        }

        private void UpdateCurrentCategoryNode(TreeNode<T, long> node)
        {
            var currentNode = _currentCategoryNodeSubject.Value;
            // When nothing is selected yet or the root is selected, a new tree simply replaces the
            // current node.
            if (currentNode == null || currentNode.IsRoot)
            {
                SetCurrentCategoryNode(node);
                return;
            }
            try
            {
                // This keeps a deeper selection across a tree update by looking up the same id
                // under the new root. For example, with category 7 selected, an updated tree moves
                // the selection to the new node 7; if that lookup throws, the selection falls back
                // to the new root.
                SetCurrentCategoryNode(node.FindChildNodeWithId(currentNode.Id));
            }
            catch (Exception _)
            {
                SetCurrentCategoryNode(node);
            }
        }

        public virtual IDisposable SetCurrentCategoryNode(TreeNode<T, long> node)
        {
            // The returned disposable can cancel the push if it has not run yet.
            return _realmScheduler.Schedule(() => _currentCategoryNodeSubject.OnNext(node));
        }

        public IDisposable SetCurrentCategory(long categoryId)
        {
            // Reads the current node once. Asking for the id that is already selected does
            // nothing. Otherwise the id is searched for from the current node, and a lookup error
            // goes to CatchAndLogException instead of reaching SetCurrentCategoryNode.
            return GetCurrentCategoryNode()
                .FirstAsync()
                .Where(x => x.Id != categoryId)
                .Select(x => x.FindNodeWithId(categoryId))
                .CatchAndLogException()
                .SubscribeSafe(x => SetCurrentCategoryNode(x));
        }

        public IObservable<TreeNode<T, long>> GetCurrentCategoryNode()
        {
            // Hides the initial null and repeated pushes of an equal node, so subscribers only see
            // actual changes.
            return _currentCategoryNodeSubject.WhereNotNull().DistinctUntilChanged();
        }

        public IObservable<T> GetCurrentCategory()
        {
            return GetCurrentCategoryNode().Select(x => x.Data);
        }

        public void Dispose()
        {
            // Ends the bus and repository subscriptions made in the constructor; the subject
            // itself is not completed here.
            _disposables.Dispose();
        }
    }
}

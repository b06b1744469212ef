/*
 * Category selector for the articles tab. It resolves the article categories repository from the
 * Splat locator when none is passed, and it reacts only to tab-selection signals meant for
 * articles. Each chosen node is handed to the promotion items repository before the base class
 * publishes it.
 */
using System.Reactive.Concurrency;

using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Scheduler;

using ReactiveUI;

using Splat;

using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Services.Categories
{
    public class ArticleCategorySelector : CategorySelectorBase<ArticleCategory>, IArticleCategorySelector
    {
        public ArticleCategorySelector(
            long rootCategoryId = 0, 
            IArticleCategoriesRepository? categoriesRepository = null, 
            IPromotionItemsRepository? promotionItemsRepository = null,
            IMessageBus? messageBus = null,
            IScheduler? realmScheduler = null)
            : base(
                  rootCategoryId,
                  categoriesRepository ?? Locator.Current.GetService<IArticleCategoriesRepository>(),
                  promotionItemsRepository,
                  messageBus,
                  realmScheduler
                  )
        {
        }
        protected override TabType TabType => TabType.Articles;

        public override IDisposable SetCurrentCategoryNode(TreeNode<ArticleCategory, long> node)
        {
            // This runs before the base call, so the promotion items repository learns of the node
            // at once, while the base only schedules the publish on the realm scheduler.
            _promotionItemsRepository.SetCurrentArticleCategoryNode(node);
            return base.SetCurrentCategoryNode(node);
        }
    }
}

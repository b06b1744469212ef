/*
 * Category selector for the covers tab. It resolves the cover categories repository from the Splat
 * locator when none is passed, and it answers only to tab-selection signals meant for covers. Each
 * chosen node goes to the promotion items repository before the base class schedules its
 * publication.
 */
using System.Reactive.Concurrency;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Repositories;
using ReactiveUI;
using Splat;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Services.Categories
{
    public class CoverCategorySelector : CategorySelectorBase<CoverCategory>, ICoverCategorySelector
    {
        public CoverCategorySelector(
            long rootCategoryId = 0,
            ICoverCategoriesRepository? categoriesRepository =null,
            IPromotionItemsRepository? promotionItemsRepository = null,
            IMessageBus? messageBus = null,
            IScheduler? realmScheduler = null)
            : base(
                  rootCategoryId,
                  categoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>(),
                  promotionItemsRepository,
                  messageBus,
                  realmScheduler
                  )
        {
        }

        protected override TabType TabType => TabType.Covers;

        public override IDisposable SetCurrentCategoryNode(TreeNode<CoverCategory, long> node)
        {
            // This is called before the base method, so the promotion items repository holds the
            // node before subscribers receive it from the realm scheduler.
            _promotionItemsRepository.SetCurrentCoverCategoryNode(node);
            return base.SetCurrentCategoryNode(node);
        }
    }
}

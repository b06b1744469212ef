/*
 * Category selector for the files tab. It resolves the kiosk file categories repository from the
 * Splat locator when none is passed, and it responds only to tab-selection signals meant for
 * files. Each chosen node goes to the promotion items repository before the base class queues it
 * for publication.
 */
using System;
using System.Reactive.Concurrency;

using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Repositories;

using ReactiveUI;

using Splat;

using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Services.Categories
{
    public class KioskFileCategorySelector : CategorySelectorBase<KioskFileCategory>, IKioskFileCategorySelector
    {
        public KioskFileCategorySelector(
            long rootCategoryId = 0,
            IKioskFileCategoriesRepository? categoriesRepository = null,
            IPromotionItemsRepository? promotionItemsRepository = null,
            IMessageBus? messageBus = null,
            IScheduler? realmScheduler = null)
            : base(
                  rootCategoryId,
                  categoriesRepository ?? Locator.Current.GetService<IKioskFileCategoriesRepository>(),
                  promotionItemsRepository,
                  messageBus,
                  realmScheduler
                  )
        {
        }

        protected override TabType TabType => TabType.Files;
        public override IDisposable SetCurrentCategoryNode(TreeNode<KioskFileCategory, long> node)
        {
            // The repository is updated synchronously here, while the base only queues the node on
            // the realm scheduler, so the two can briefly differ.
            _promotionItemsRepository.SetCurrentKioskFileCategoryNode(node);
            return base.SetCurrentCategoryNode(node);
        }
    }
}

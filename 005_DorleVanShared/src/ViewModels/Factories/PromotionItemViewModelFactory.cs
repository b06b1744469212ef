/*
 * Delegate that wraps one PromotionItem in a promotion item view model.
 */
using DorleVan.Shared.Models.Promotions;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate IPromotionItemViewModel PromotionItemViewModelFactory(PromotionItem promotionItem);
}

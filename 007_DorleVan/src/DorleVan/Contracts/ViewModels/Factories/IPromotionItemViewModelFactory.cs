/*
 * Delegate signature that wraps one PromotionItem in an item view model.
 */
using DorleVan.Models.Promotions;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate IPromotionItemViewModel PromotionItemViewModelFactory(PromotionItem promotionItem);
}

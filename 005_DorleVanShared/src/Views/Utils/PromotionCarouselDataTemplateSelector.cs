/*
 * Picks a carousel item template from the item's promotion type string. "banner" gets the banner
 * view, "edition" and "category" share the cover view, and any other value throws.
 */
using DorleVan.Shared.ViewModels;
using System;

namespace DorleVan.Shared.Views.Utils
{
    public sealed class PromotionCarouselDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A non-IPromotionItemViewModel item fails this cast with an InvalidCastException.
            var itemViewModel = (IPromotionItemViewModel)item;
            var promotionItem = itemViewModel.PromotionItem;
            var promotionType = promotionItem.PromotionType;
            return promotionType switch
            {
                "banner" => new DataTemplate(typeof(BannerPromotionItemView)),
                "edition" or "category" => new DataTemplate(typeof(CoverPromotionItemView)),
                _ => throw new Exception($"Couldn't select data template for unknown promotion type {promotionType}")
            };
        }
    }
}

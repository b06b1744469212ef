/*
 * Chooses a carousel item template from the promotion's type string. "banner" maps to the banner
 * view, and "edition" and "category" share the cover view. Any other value throws, and an item
 * that is not an IPromotionItemViewModel fails at the cast. Matching is case-sensitive.
 */
using System;
using DorleVan.Contracts.ViewModels;
using Xamarin.Forms;

namespace DorleVan.UI.Views.Utils
{
    public sealed class PromotionCarouselDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var promotionItemViewModel = (IPromotionItemViewModel)item;

            var promotionType = promotionItemViewModel.PromotionItem.PromotionType;
            switch (promotionType)
            {
                case "banner":
                    return new DataTemplate(typeof(BannerPromotionItemView));
                case "edition":
                case "category":
                    return new DataTemplate(typeof(CoverPromotionItemView));
                default:
                    throw new Exception($"Couldn't select data template for unknown promotion type {promotionType}");
            }
        }
    }
}

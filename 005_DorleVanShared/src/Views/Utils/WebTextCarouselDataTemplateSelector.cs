/*
 * Chooses a template by the item's runtime interface. Arms are tried in order, so an item
 * implementing both interfaces gets ArticleView; null and other types throw.
 */
using DorleVan.Shared.ViewModels;
using System;

namespace DorleVan.Shared.Views.Utils
{
    public sealed class WebTextCarouselDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item switch
            {
                IArticleViewModel => new DataTemplate(typeof(ArticleView)),
                ITextWidgetViewModel => new DataTemplate(typeof(TextWidgetView)),
                _ => throw new Exception($"Couldn't select data template for unknown item: {item}")
            };
        }
    }
}

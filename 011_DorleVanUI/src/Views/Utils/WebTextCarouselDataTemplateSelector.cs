/*
 * Picks the article view or the text-widget view by the item's view-model interface, and throws
 * for anything else. Cases are tested in order, so an item implementing both interfaces gets
 * ArticleView.
 */
using System;
using DorleVan.Contracts.ViewModels;
using Xamarin.Forms;

namespace DorleVan.UI.Views.Utils
{
    public sealed class WebTextCarouselDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case IArticleViewModel _:
                    return new DataTemplate(typeof(ArticleView));
                case ITextWidgetViewModel _:
                    return new DataTemplate(typeof(TextWidgetView));
                default:
                    throw new Exception($"Couldn't select data template for unknown item: {item}");
            }
        }
    }
}

/*
 * Delegate type that builds a content item view model from a ContentItem.
 */
using DorleVan.Models.Contents;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate IContentItemViewModel ContentItemViewModelFactory(ContentItem contentItem);
}

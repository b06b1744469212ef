/*
 * Delegate that produces a content item view model from one ContentItem.
 */
using DorleVan.Shared.Models.Contents;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate IContentItemViewModel ContentItemViewModelFactory(ContentItem contentItem);
}

/*
 * Builds a bookmark view model from a bookmark, an index and selection state.
 */
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate IBookmarkViewModel BookmarkViewModelFactory(Bookmark bookmark, int index, ISelectableViewModel selectableViewModel);
}

/*
 * Delegate that builds a bookmark view model from a Bookmark, an int index and a selectable view
 * model.
 */
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate IBookmarkViewModel BookmarkViewModelFactory(Bookmark bookmark, int index, ISelectableViewModel selectableViewModel);
}

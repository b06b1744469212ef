/*
 * Builds a cover view model from a cover, an index and selection state.
 */
using DorleVan.Shared.Models.Covers;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate ICoverViewModel CoverViewModelFactory(Cover cover, int index, ISelectableViewModel selectableViewModel);
}

/*
 * Delegate that creates a text widget view model for one Widget.
 */
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate ITextWidgetViewModel TextWidgetViewModelFactory(Widget widget);
}

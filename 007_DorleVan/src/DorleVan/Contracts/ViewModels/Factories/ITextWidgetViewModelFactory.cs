/*
 * Delegate that builds a text widget view model from one Widget.
 */
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate ITextWidgetViewModel TextWidgetViewModelFactory(Widget widget);
}

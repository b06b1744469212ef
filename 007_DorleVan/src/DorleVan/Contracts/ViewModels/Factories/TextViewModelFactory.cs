/*
 * Factory delegate that builds an ITextViewModel from a Widget.
 */
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate ITextViewModel TextViewModelFactory(Widget widget);
}

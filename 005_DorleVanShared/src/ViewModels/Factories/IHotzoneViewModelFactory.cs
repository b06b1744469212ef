/*
 * Creates a hotzone view model from a RectangleF area, pagesIndex, Widget and icon string.
 */
using DorleVan.Shared.Models.Editions.Widgets;
using System.Drawing;

namespace DorleVan.Shared.ViewModels.Factories
{
    public interface IHotzoneViewModelFactory
    {
        IHotzoneViewModel Create(RectangleF rect, int pagesIndex, Widget widget, string icon);
    }
}

/*
 * Factory that creates a hotzone view model from a rectangle, a page index, a widget and an icon
 * string.
 */
using System.Drawing;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public interface IHotzoneViewModelFactory
    {
        IHotzoneViewModel Create(RectangleF rect, int pagesIndex, Widget widget, string icon);
    }
}

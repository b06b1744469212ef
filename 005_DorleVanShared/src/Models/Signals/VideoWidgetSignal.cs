/*
 * Signals a video widget's visibility and its float-coordinate RectangleF area; the widget and
 * ShouldShow go to MediaWidgetSignal.
 */
using System.Drawing;
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record VideoWidgetSignal(Widget Widget, bool ShouldShow, RectangleF VideoRect) 
    : MediaWidgetSignal(Widget, ShouldShow);

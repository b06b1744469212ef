/*
 * Immutable event payload holding a scroll position as x and y doubles plus the direction of the
 * scroll.
 */
using System;

namespace DorleVan.Models.CustomEventArgs
{
    public sealed class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs (double x, double y, ScrollDirection direction)
        {
            X = x;
            Y = y;
            Direction = direction;
        }

        public double X { get; }
        public double Y { get; }
        public ScrollDirection Direction { get; }
    }
}

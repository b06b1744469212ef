/*
 * Event payload for a scroll: the X and Y values and the scroll direction are set once in the
 * constructor and cannot change afterwards.
 */
using System;

namespace DorleVan.Shared.Models.CustomEventArgs
{
    public sealed class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y, ScrollDirection direction)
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

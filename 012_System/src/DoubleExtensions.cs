/*
 * Linearly maps a fraction in [0, 1] onto the span from minValue to maxValue, throwing for inputs
 * outside that interval.
 */
using System;

namespace System
{
    public static class DoubleExtensions
    {
        public static double ShiftBetween(this double input, double minValue, double maxValue)
        {
            if (!(input < 0) && !(input > 1))
            {
                double range = maxValue - minValue;
                // Example: input 0.25, min 10, max 30 gives 10 + 20 * 0.25 = 15; an input of 0
                // returns minValue and 1 returns maxValue.
                double shiftedValue = minValue + range * input;
                return shiftedValue;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(input), "Input must be between 0 and 1.");
            }
        }
    }
}

/*
 * Checks ShiftBetween: 0.25 between 10 and 0 gives 7.5, NaN stays NaN, and 1.5 throws
 * ArgumentOutOfRangeException.
 */
namespace DorleVan.Tests;

public class DoubleExtensionsTests
{
    [Fact]
    public void ShiftBetween_maps_the_unit_range_onto_the_given_range_and_refuses_values_outside_it()
    {
        Assert.Equal(7.5, 0.25.ShiftBetween(10, 0));
        Assert.True(double.IsNaN(double.NaN.ShiftBetween(0, 1)));
        Assert.Throws<ArgumentOutOfRangeException>(() => 1.5.ShiftBetween(0, 1));
    }
}
